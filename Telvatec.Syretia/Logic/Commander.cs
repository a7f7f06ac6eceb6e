/*
 * Runs commands one at a time on a single background worker, which Initialize starts, so queued
 * work is only processed after that call. Callers add commands to a blocking queue and wait on
 * each command's Done task. The worker completes that task after Do, and also after a failure has
 * been logged. A null entry in the queue means undo, which pops and undoes the last completed
 * command that reported CanUndo. When nothing arrives for two seconds, the worker raises Idle.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Infrastructure;
using Ninject;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telvatec.Syretia.Logic
{
    public class Commander: IInitializable
    {
        readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        readonly BackgroundWorker _worker = new BackgroundWorker
        {
            WorkerSupportsCancellation = true
        };
        readonly BlockingCollection<Command> _waiting = new BlockingCollection<Command>();
        /// <summary>
        /// Only the worker thread reads or changes this stack.
        /// </summary>
        readonly Stack<Command> _completed = new Stack<Command>();
        static readonly TimeSpan IdleTime = TimeSpan.FromSeconds(2);

        [Inject]
        public ILogging Logger
        {
            get;
            set;
        }

        [Inject]
        public ISettingsManager SettingsManager
        {
            get;
            set;
        }

        public void Initialize()
        {
            _worker.DoWork += DoWork;
            _worker.RunWorkerAsync();
        }

        public event EventHandler Idle;

        /// <summary>
        /// These static helpers resolve the shared Commander from the IoC kernel; BeginRun queues
        /// the command and does not wait for it.
        /// </summary>
        public static void Run(Action action) =>
            IocKernel.Get<Commander>().Run(new Command(action));

        public static void BeginRun(Action action) =>
            IocKernel.Get<Commander>().RunAsync(new Command(action));

        public static async Task RunAsync(Action action) =>
            await IocKernel.Get<Commander>().RunAsync(new Command(action));

        public async Task RunAsync(Command cmd)
        {
            try
            {
                await _lock.WaitAsync();
                _waiting.Add(cmd);
            }
            finally
            {
                _lock.Release();
            }
            await cmd.Done.Task;
        }

        public void Run(Command cmd)
        {
            try
            {
                _lock.Wait();
                _waiting.Add(cmd);
            }
            finally
            {
                _lock.Release();
            }

            // For an undo request cmd is null and there is no Done task, so the call returns as
            // soon as the request is queued.
            cmd?.Done.Task.GetAwaiter().GetResult();
        }

        public void Undo() =>
            Run((Command)null);

        void UndoInternal()
        {
            if (_completed.Any())
                _completed.Pop().Undo();
        }

        void DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                if (!_waiting.TryTake(out var cmd, IdleTime))
                {
                    // Raised on the worker thread, not the caller's, each time two seconds pass
                    // with no command.
                    Idle?.Invoke(this, EventArgs.Empty);
                    continue;
                }

                if (cmd == null)
                {
                    try
                    {
                        UndoInternal();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Command.Undo() failed");
                    }
                }
                else
                {
                    try
                    {
                        cmd.Do();
                        if (cmd.CanUndo)
                            _completed.Push(cmd);
                        // Done is set only after the command is pushed, so a caller that requests
                        // an undo right after Run returns finds that command on the stack.
                        cmd.Done.SetResult(0);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Command.Do() failed");
                        // The caller waiting in Run must not wait forever for a failed command.
                        cmd.Done.SetResult(0);
                    }
                }
            }
        }
    }
}
