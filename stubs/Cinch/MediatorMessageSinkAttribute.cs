// Stand-in for Cinch (WPF MVVM framework): MediatorMessageSinkAttribute, which marks a method as the
// handler of a mediator message.
using System;

namespace Cinch
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MediatorMessageSinkAttribute : Attribute
    {
        public MediatorMessageSinkAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
