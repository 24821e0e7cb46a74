/*
 * Button with styling dependency properties and click gating. OnClick raises the click only when
 * the button is enabled, visible and not busy. Unless repeat is on, it also requires more than 500
 * ms since the last raised click. With repeat enabled, a left press starts a DispatcherTimer that
 * first waits RepeatDelay and then calls OnClick every RepeatInterval. The timer stops on release,
 * when the mouse leaves or when capture is lost. CallOnClick sends outside callers through the
 * same gating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GarmeLin.Icons;

namespace GarmeLin.GuiElements.Common
{
    public class MButton : Button
    {
        /// <summary>
        /// Minimum gap in milliseconds between two raised clicks while repeat is disabled.
        /// </summary>
        private const long QUICK_CLICK_TIME_MS = 500;

        /// <summary>
        /// The default of 15 applies to all four corners.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius),
                typeof(CornerRadius),
                typeof(MButton),
                new PropertyMetadata(new CornerRadius(15)));


        /// <summary>
        /// Text is a view of Content: reading it gives null whenever Content is not a string.
        /// </summary>
        public string Text
        {
            get => Content as string;
            set => Content = value;
        }


        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register(
                nameof(Type),
                typeof(ButtonType),
                typeof(MButton),
                new PropertyMetadata(ButtonType.Primary)
            );

        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(
                nameof(IsBusy),
                typeof(bool),
                typeof(MButton),
                new PropertyMetadata(false)
            );

        public static readonly DependencyProperty IsLastNavButtonProperty =
            DependencyProperty.Register(
                nameof(IsLastNavButton),
                typeof(bool),
                typeof(MButton),
                new PropertyMetadata(false)
            );

        public static readonly DependencyProperty IsFirstNavButtonProperty =
            DependencyProperty.Register(
                nameof(IsFirstNavButton),
                typeof(bool),
                typeof(MButton),
                new PropertyMetadata(false)
            );

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
                nameof(Icon),
                typeof(FontIcon.FontIconType),
                typeof(MButton),
                new PropertyMetadata(FontIcon.FontIconType.IconNone)
            );

        public enum ButtonType
        {
            Primary,
            Secondary,
            Dangerous,
            ToolBar,
            NavigationMenu,
            IconLarge,
            IconNormal,
            IconSmall,
            IconMenu,
            IconLink
        }

        /// <summary>
        /// Millisecond time of the last raised click. It starts at zero, so the first click always
        /// passes the gap check.
        /// </summary>
        private long _lastClickMs;
        public static readonly DependencyProperty IsRepeatEnabledProperty =
            DependencyProperty.Register(
                nameof(IsRepeatEnabled),
                typeof(bool),
                typeof(MButton),
                new PropertyMetadata(false)
            );

        public static readonly DependencyProperty RepeatDelayProperty =
            DependencyProperty.Register(
                nameof(RepeatDelay),
                typeof(int),
                typeof(MButton),
                new PropertyMetadata(400)
            );

        public static readonly DependencyProperty RepeatIntervalProperty =
            DependencyProperty.Register(
                nameof(RepeatInterval),
                typeof(int),
                typeof(MButton),
                new PropertyMetadata(100)
            );

        /// <summary>
        /// Created on the first press with repeat enabled and reused for every later press.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Set on press and cleared by StopTimer. The Tick handler checks it, so a tick that
        /// arrives after release does nothing.
        /// </summary>
        private bool _isPressed;

        /// <summary>
        /// Points the default style key at MButton, so the theme's MButton style is used instead of
        /// the plain Button style.
        /// </summary>
        static MButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MButton),
                new FrameworkPropertyMetadata(typeof(MButton)));
        }

        public FontIcon.FontIconType Icon
        {
            get => (FontIcon.FontIconType)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ButtonType Type
        {
            get => (ButtonType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public bool IsLastNavButton
        {
            get => (bool)GetValue(IsLastNavButtonProperty);
            set => SetValue(IsLastNavButtonProperty, value);
        }

        public bool IsFirstNavButton
        {
            get => (bool)GetValue(IsFirstNavButtonProperty);
            set => SetValue(IsFirstNavButtonProperty, value);
        }

        protected override void OnClick()
        {
            // Clicks on a hidden, disabled or busy button are dropped here, including those from
            // CallOnClick and from the repeat timer.
            bool enabled = IsEnabled && Visibility == Visibility.Visible && !IsBusy;

            // Wall-clock milliseconds from DateTime.Now. A second click 300 ms after the last
            // gives 300 > 500, which is false, so it is swallowed unless IsRepeatEnabled lets it
            // through.
            long currentTimeMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            bool timeout = (currentTimeMs - _lastClickMs) > QUICK_CLICK_TIME_MS;
            if (enabled && (IsRepeatEnabled || timeout))
            {
                base.OnClick();
                // Only clicks that were actually raised update the timestamp, so swallowed clicks
                // do not extend the wait.
                _lastClickMs = currentTimeMs;
            }
        }

        public void CallOnClick()
        {
            OnClick();
        }

        public bool IsRepeatEnabled
        {
            get => (bool)GetValue(IsRepeatEnabledProperty);
            set => SetValue(IsRepeatEnabledProperty, value);
        }

        public int RepeatDelay
        {
            get => (int)GetValue(RepeatDelayProperty);
            set => SetValue(RepeatDelayProperty, value);
        }

        public int RepeatInterval
        {
            get => (int)GetValue(RepeatIntervalProperty);
            set => SetValue(RepeatIntervalProperty, value);
        }


        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Base handling always runs; only repeat buttons start the timer.
            if (!IsRepeatEnabled)
                return;

            _isPressed = true;
            EnsureTimer();
            // The interval is reset to RepeatDelay on every press because the Tick handler
            // switched it to RepeatInterval. With the defaults, holding for one second gives timer
            // clicks at about 400, 500, … and 1000 ms.
            _timer.Interval = TimeSpan.FromMilliseconds(RepeatDelay);
            _timer.Start();
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Release, leaving the button and losing capture all go through StopTimer, so
            // repeating ends once the pointer no longer holds this button.
            StopTimer();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            StopTimer();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            StopTimer();
        }

        private void EnsureTimer()
        {
            if (_timer != null)
                return;

            _timer = new DispatcherTimer();
            // The handler is attached only once, because EnsureTimer returns early once the timer
            // exists.
            _timer.Tick += (s, e) =>
            {
                if (!_isPressed)
                    return;

                OnClick();

                // After the first tick, every later tick uses RepeatInterval.
                _timer.Interval = TimeSpan.FromMilliseconds(RepeatInterval);
            };
        }

        private void StopTimer()
        {
            _isPressed = false;
            _timer?.Stop();
        }
    }
}
