using System;
using System.Windows;
using System.Windows.Threading;

namespace UserMonitorGUI.Helpers
{
    /// <summary>
    /// Вспомогательный класс установки фокуса
    /// </summary>
    public static class FocusHelper
    {
        /// <summary>
        /// Опрашивает необходим ли фокус
        /// </summary>
        /// <param name="obj">Объект запроса</param>
        /// <returns>true - необходим</returns>
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        /// <summary>
        /// Устанавливает фокус
        /// </summary>
        /// <param name="obj">Объект запроса</param>
        /// <param name="value">true - фокус</param>
        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Регистрация атрибута "IsFocused"
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
                "IsFocused",
                typeof(bool),
                typeof(FocusHelper),
                new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        /// <summary>
        /// Only a change to true sets focus. To focus again, the value has to go back to false
        /// first.
        /// </summary>
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Throws InvalidCastException if the property is attached to something other than a
            // UIElement.
            var uie = (UIElement)d;
            if ((bool)e.NewValue)
            {
                // Focus is deferred at Input priority so it runs after the current change
                // notification completes, on the dispatcher of the thread that raised it.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    DispatcherPriority.Input,
                    new Action(() => { uie.Focus(); }));
            }
        }
    }
}
