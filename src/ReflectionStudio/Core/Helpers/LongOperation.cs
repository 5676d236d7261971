using System;
using System.Windows;
using System.Windows.Input;
using ReflectionStudio.Core.Events;

namespace ReflectionStudio.Core.Helpers
{
    /// <summary>
    /// Shows the wait cursor on the owner and its message as status until disposed.
    /// </summary>
    public class LongOperation : IDisposable
    {
        private readonly FrameworkElement owner;
        private readonly Cursor cursor;

        public LongOperation(FrameworkElement owner, string message)
        {
            this.owner = owner;
            cursor = owner.Cursor;
            owner.Cursor = Cursors.Wait;
            EventDispatcher.Instance.RaiseStatus(message);
        }

        public void Dispose()
        {
            owner.Cursor = cursor;
        }
    }
}
