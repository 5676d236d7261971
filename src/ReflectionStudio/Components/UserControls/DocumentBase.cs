using System.Collections.Generic;
using System.Windows.Controls;

namespace ReflectionStudio.Components.UserControls
{
    /// <summary>
    /// Base of the report documents: a user control set up with the program's parameters.
    /// </summary>
    public class DocumentBase : UserControl
    {
        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
        }
    }
}
