/*
 * Kinds of status message passed with each EventDispatcher.RaiseStatus message.
 */
namespace ReflectionStudio.Core.Events
{
    public enum StatusEventType
    {
        Information
    }
}
