// Stand-in for Cinch (WPF MVVM framework): MediatorMessageSinkAttribute, which marks a method as the
// handler of a mediator message. Handlers are registered with Mediator.RegisterHandler, so the
// message name is not read back.
using System;

namespace Cinch
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MediatorMessageSinkAttribute : Attribute
    {
        public MediatorMessageSinkAttribute(string message)
        {
        }
    }
}
