/*
 * Wraps an action for the commander's worker to run; Done is completed once it has run, and the
 * base command cannot be undone.
 */
using System;
using System.Threading.Tasks;

namespace Telvatec.Syretia.Logic
{
    public class Command
    {
        readonly Action _cmd;
        public TaskCompletionSource<int> Done = new TaskCompletionSource<int>();

        internal Command(Action cmd) =>
            _cmd = cmd;

        internal virtual void Do() =>
            _cmd();

        internal virtual void Undo()
        {
        }

        public virtual bool CanUndo => false;
    }
}
