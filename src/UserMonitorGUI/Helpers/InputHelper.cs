using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;

namespace UserMonitorGUI.Helpers
{
    /// <summary>
    /// Класс вспомогательной операции
    /// </summary>
    public static class InputHelper
    {
        /// <summary>
        /// Возвращает установленную команду
        /// </summary>
        /// <param name="target">Объект установки</param>
        /// <returns>Интерфейс команды</returns>
        public static ICommand GetEnterKeyCommand(DependencyObject target)
        {
            return (ICommand)target.GetValue(EnterKeyCommandProperty);
        }

        /// <summary>
        /// Устанавливает команду
        /// </summary>
        /// <param name="target">Объект установки</param>
        /// <param name="value">Интерфейс команды</param>
        public static void SetEnterKeyCommand(DependencyObject target, ICommand value)
        {
            target.SetValue(EnterKeyCommandProperty, value);
        }

        /// <summary>
        /// Регистрация атрибута "EnterKeyCommand"
        /// </summary>
        public static readonly DependencyProperty EnterKeyCommandProperty =
            DependencyProperty.RegisterAttached("EnterKeyCommand", typeof(ICommand), typeof(InputHelper), new PropertyMetadata(null, OnEnterKeyCommandChanged));

        /// <summary>
        /// Обработка событий по нажатии клавиши "Ввод"
        /// </summary>
        /// <param name="target">Объект данных</param>
        /// <param name="e">Данные события</param>
        private static void OnEnterKeyCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The handler is added once, when the first command is set, and runs the command that
            // the property holds when Enter is pressed. If it is null, pressing Enter throws, and
            // CanExecute is never checked.
            if (e.OldValue != null)
                return;

            // The target must be a Control, or the cast throws.
            Control control = (Control)target;

            control.KeyDown += (s, args) =>
            {
                if (args.Key == Key.Return)
                {
                    // Pushes the typed text to its source first in case the Text binding has not
                    // updated yet. A PasswordBox has no Text binding, so the expression is null
                    // and the update is skipped.
                    BindingExpression textBinding = control.GetBindingExpression(TextBox.TextProperty);
                    textBinding?.UpdateSource();
                    GetEnterKeyCommand(control).Execute(null);
                }
            };
        }
    }
}
