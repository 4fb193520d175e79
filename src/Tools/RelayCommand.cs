using System;
using System.Windows.Input;

namespace AViewer.Tools
{
    /// <summary>
    /// ICommand接口(指定类型)
    /// </summary>
    /// <typeparam name="T">参数类型</typeparam>
    class RelayCommand<T> : ICommand
    {
        /// <summary>
        /// Command with a typed parameter; the object overloads cast to T before calling the
        /// delegates.
        /// </summary>
        private readonly Action<T> _execute = null;
        private readonly Predicate<T> _canExecute = null;

        /// <summary>
        /// ICommand构造函数
        /// </summary>
        /// <param name="execute">执行方法</param>
        /// <param name="canExecute">是否可执行</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="parameter">参数</param>
        private void Execute(T parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// 检查是否可执行
        /// </summary>
        /// <param name="parameter">参数</param>
        /// <returns>Boolean</returns>
        private Boolean CanExecute(T parameter)
        {
            // No predicate means the command can always run for a non-null parameter.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        /// <summary>
        /// 检查是否可执行
        /// </summary>
        /// <param name="parameter">参数</param>
        /// <returns>Boolean</returns>
        public bool CanExecute(object parameter)
        {
            // A null parameter always disables the command, even when no predicate was given.
            return parameter == null ? false : CanExecute((T)parameter);
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="parameter">参数</param>
        public void Execute(object parameter)
        {
            // The cast throws when the parameter is not a T; a null passes for reference types.
            _execute((T)parameter);
        }

        /// <summary>
        /// 是否执行改变
        /// </summary>
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// 发生是否执行改变
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // CanExecuteChanged fires only through this call, so callers must raise it after any
            // state the predicate reads changes.
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
