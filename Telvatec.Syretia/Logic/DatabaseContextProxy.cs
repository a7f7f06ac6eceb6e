using System;
using System.Threading;
using System.Threading.Tasks;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Ui.Interactivity.Contract;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Class to proxy the access to the active database context.
    /// </summary>
    public class DatabaseContextProxy
    {
        private readonly IDatabaseContextFactory _databaseContextFactory;
        private readonly IDialogService _dialogService;
        private DatabaseContext _activeContext;
        /// <summary>
        /// A single permit, so at most one caller at a time uses the active context, whether it
        /// enters through the synchronous or the asynchronous methods.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseContextProxy"/> class.
        /// </summary>
        /// <param name="databaseContextFactory">The database context factory.</param>
        /// <param name="dialogService">The dialog service.</param>
        public DatabaseContextProxy(IDatabaseContextFactory databaseContextFactory, IDialogService dialogService)
        {
            _databaseContextFactory = databaseContextFactory ?? throw new ArgumentNullException(nameof(databaseContextFactory));
            _dialogService = dialogService;
        }

        /// <summary>
        /// Gets the active database context.
        /// </summary>
        /// <returns>The active database context.</returns>
        public DatabaseContext GetActiveContext()
        {
            return _activeContext;
        }

        /// <summary>
        /// Creates and opens the active context.
        /// </summary>
        public void CreateAndOpenActiveContext()
        {
            // Any previously active context is closed and disposed before it is replaced.
            CloseActiveContext();
            _activeContext = _databaseContextFactory.Create();
            _activeContext.OpenConnection();
        }

        /// <summary>
        /// Closes the active context.
        /// </summary>
        public void CloseActiveContext()
        {
            if (_activeContext == null)
            {
                return;
            }

            // The null check above runs outside the semaphore, so a running operation finishes
            // before the context is closed. If the 60 second wait fails, the context stays open
            // and the user only sees the timeout dialog.
            if (_semaphore.Wait(TimeSpan.FromSeconds(60)))
            {
                try
                {
                    _activeContext.CloseConnection();
                    _activeContext.Dispose();
                    // Clearing the field makes later calls to this method return early, while
                    // operations run afterwards receive null.
                    _activeContext = null;
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            else
            {
                _dialogService.ShowExceptionDialog(new TimeoutException());
            }
        }

        /// <summary>
        /// Executes a database operation using the active context.
        /// </summary>
        /// <param name="dbOperation">The database operation to execute.</param>
        public void ExecuteDbOperation(Action<DatabaseContext> dbOperation)
        {
            if (_semaphore.Wait(TimeSpan.FromSeconds(60)))
            {
                try
                {
                    // Exceptions thrown by the operation reach the caller. The finally block still
                    // releases the permit, so a failed operation does not block later ones.
                    dbOperation.Invoke(_activeContext);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            else
            {
                _dialogService.ShowExceptionDialog(new TimeoutException());
            }
        }

        /// <summary>
        /// Executes a database operation within the active context asynchronously.
        /// </summary>
        /// <param name="dbOperation">The database operation to execute.</param>
        public async Task ExecuteDbOperationAsync(Action<DatabaseContext> dbOperation)
        {
            // Only the wait is asynchronous. The operation itself runs synchronously on the thread
            // that resumes after the wait.
            if (await _semaphore.WaitAsync(TimeSpan.FromSeconds(60)))
            {
                try
                {
                    dbOperation.Invoke(_activeContext);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            else
            {
                _dialogService.ShowExceptionDialog(new TimeoutException());
            }
        }

        /// <summary>
        /// Evaluates a database operation using the active context and a predicate.
        /// </summary>
        /// <param name="dbOperation">The database operation to execute.</param>
        /// <returns>True or false based on the <paramref name="dbOperation"/>.</returns>
        public bool TryExecuteDbOperation(Predicate<DatabaseContext> dbOperation)
        {
            if (_semaphore.Wait(TimeSpan.FromSeconds(60)))
            {
                try
                {
                    return dbOperation.Invoke(_activeContext);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            else
            {
                _dialogService.ShowExceptionDialog(new TimeoutException());
                // A timeout cannot be told apart from an operation that returned false. In both
                // cases the caller gets false.
                return false;
            }
        }

        /// <summary>
        /// Executes a database function and returns the result.
        /// </summary>
        /// <typeparam name="T">The type of the result.</typeparam>
        /// <param name="dbFunc">The database function to execute.</param>
        /// <returns>The result of the database function.</returns>
        public T ExecuteDbFunc<T>(Func<DatabaseContext, T> dbFunc)
        {
            if (_semaphore.Wait(TimeSpan.FromSeconds(60)))
            {
                try
                {
                    return dbFunc.Invoke(_activeContext);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            else
            {
                _dialogService.ShowExceptionDialog(new TimeoutException());
                // After a timeout the caller gets the type's default, such as null or 0, so a real
                // result equal to the default looks the same.
                return default(T);
            }
        }

        /// <summary>
        /// Executes a database operation within the active context asynchronously and returns the result.
        /// </summary>
        /// <typeparam name="T">The type of the result.</typeparam>
        /// <param name="dbFunc">The database function to execute.</param>
        public async Task<T> ExecuteDbFuncAsync<T>(Func<DatabaseContext, T> dbFunc)
        {
            if (await _semaphore.WaitAsync(TimeSpan.FromSeconds(60)))
            {
                try
                {
                    return dbFunc.Invoke(_activeContext);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            else
            {
                _dialogService.ShowExceptionDialog(new TimeoutException());
                // As in ExecuteDbFunc, the default value is returned after a timeout.
                return default(T);
            }
        }
    }
}
