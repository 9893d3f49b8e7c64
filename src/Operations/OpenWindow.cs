using System;

using Manager.ViewModels;
using Manager.Views;

namespace Manager.Operations
{
    /// <summary>
    /// Opens the settings window at most once; a later call restores and focuses the existing
    /// instance instead of creating another.
    /// </summary>
    class WindowSettings : IWindowService
    {
        // Track if window is open or not
        public bool WindowOpen = false;

        // Keep a class level variable referencing our window.
        // We will use this later when we want to show / hide the window.
        private Settings settings;

        /// <summary>
        /// Each call while closed builds a fresh window and view model, so settings view state does
        /// not carry over between openings.
        /// </summary>
        public void CreateWindow()
        {
            // Only show the window if it isn't already open
            // This is to prevent multiple instances of this window being opened
            if (!WindowOpen)
            {
                // Store our window
                settings = new Settings() { DataContext = new SettingsViewModel() };
                // Subscribing before Show means WindowOpen is cleared whenever the user closes the
                // window, letting the next call create a new one.
                settings.Closed += CloseWindow;
                settings.Show();

                WindowOpen = true;
            }
            else
            {
                // Relies on settings having been assigned by an earlier call; WindowOpen is only
                // true after that.
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            // A shown window may still be behind others or minimized, so visibility, state and
            // focus are each handled separately.
            if (!settings.IsVisible)
            {
                // Bring it to the foreground
                settings.Show();
            }

            if (settings.WindowState == System.Windows.WindowState.Minimized)
            {
                // Restore to normal window state
                settings.WindowState = System.Windows.WindowState.Normal;
            }

            // Activate, focus and bring window to the top
            settings.Activate();

            // With this trick, the window will be focused
            settings.Topmost = true;
            // Toggling Topmost on and off raises the window above others without leaving it pinned
            // on top.
            settings.Topmost = false;

            // Focus the window
            settings.Focus();
        }

        /// <summary>
        /// Only resets the flag; the old window object stays referenced until the next CreateWindow
        /// replaces it.
        /// </summary>
        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }

    /// <summary>
    /// Same single-instance pattern as WindowSettings, for the measurement options window.
    /// </summary>
    class WindowMeasurementOptions : IWindowService
    {
        // Track if window is open or not
        public bool WindowOpen = false;

        // Keep a class level variable referencing our window.
        // We will use this later when we want to show / hide the window.
        private MeasurementOptions measurementOptions;

        /// <summary>
        /// A new view model is created per opening, so nothing entered in a closed window survives.
        /// </summary>
        public void CreateWindow()
        {
            // Only show the window if it isn't already open
            // This is to prevent multiple instances of this window being opened
            if (!WindowOpen)
            {
                // Store our window
                measurementOptions = new MeasurementOptions() { DataContext = new MeasurementOptionsViewModel() };
                measurementOptions.Closed += CloseWindow;
                measurementOptions.Show();

                WindowOpen = true;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!measurementOptions.IsVisible)
            {
                // Bring it to the foreground
                measurementOptions.Show();
            }

            if (measurementOptions.WindowState == System.Windows.WindowState.Minimized)
            {
                // Restore to normal window state
                measurementOptions.WindowState = System.Windows.WindowState.Normal;
            }

            // Activate, focus and bring window to the top
            measurementOptions.Activate();

            // With this trick, the window will be focused
            measurementOptions.Topmost = true;
            measurementOptions.Topmost = false;

            // Focus the window
            measurementOptions.Focus();
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }

    /// <summary>
    /// Same single-instance pattern as WindowSettings, for the diagnostic options window.
    /// </summary>
    class WindowDiagnosticOptions : IWindowService
    {
        // Track if window is open or not
        public bool WindowOpen = false;

        // Keep a class level variable referencing our window.
        // We will use this later when we want to show / hide the window.
        private DiagnosticOptions diagnosticOptions;

        public void CreateWindow()
        {
            // Only show the window if it isn't already open
            // This is to prevent multiple instances of this window being opened
            if (!WindowOpen)
            {
                // Store our window
                diagnosticOptions = new DiagnosticOptions() { DataContext = new DiagnosticOptionsViewModel() };
                diagnosticOptions.Closed += CloseWindow;
                diagnosticOptions.Show();

                WindowOpen = true;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!diagnosticOptions.IsVisible)
            {
                // Bring it to the foreground
                diagnosticOptions.Show();
            }

            if (diagnosticOptions.WindowState == System.Windows.WindowState.Minimized)
            {
                // Restore to normal window state
                diagnosticOptions.WindowState = System.Windows.WindowState.Normal;
            }

            // Activate, focus and bring window to the top
            diagnosticOptions.Activate();

            // With this trick, the window will be focused
            diagnosticOptions.Topmost = true;
            diagnosticOptions.Topmost = false;

            // Focus the window
            diagnosticOptions.Focus();
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }

    /// <summary>
    /// Unlike the option windows, the error window and its view model are supplied once through
    /// AttachViewModel and reused, so logged rows persist across hide and show.
    /// </summary>
    class WindowError : IWindowService
    {
        // Track if window is open or not
        public bool WindowOpen = false;
        /// <summary>
        /// Set when the window was allowed to really close, so callers can tell the view no longer
        /// exists.
        /// </summary>
        public bool ViewDestroyed = false;

        // Keep a class level variable referencing our window.
        // We will use this later when we want to show / hide the window.
        private Error error;

        /// <summary>
        /// Must be called before CreateWindow or ShowWindow, which dereference error without a
        /// check.
        /// </summary>
        public void AttachViewModel(ErrorViewModel vm)
        {
            // Store our window
            error = new Error() { DataContext = vm };
        }

        /// <summary>
        /// Handlers are removed before they are added, so a window shown again after a hide keeps
        /// one Closing and one Closed handler.
        /// </summary>
        public void CreateWindow()
        {
            // Only show the window if it isn't already open
            // This is to prevent multiple instances of this window being opened
            if (!WindowOpen)
            {
                error.Closing -= HideWindow;
                error.Closed -= CloseWindow;
                error.Closing += HideWindow;
                error.Closed += CloseWindow;
                error.Show();

                WindowOpen = true;
                ViewDestroyed = false;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!error.IsVisible)
            {
                // Bring it to the foreground
                error.Show();
            }

            if (error.WindowState == System.Windows.WindowState.Minimized)
            {
                // Restore to normal window state
                error.WindowState = System.Windows.WindowState.Normal;
            }

            // Activate, focus and bring window to the top
            error.Activate();

            // With this trick, the window will be focused
            error.Topmost = true;
            error.Topmost = false;

            // Focus the window
            error.Focus();
        }

        /// <summary>
        /// While error rows exist, closing is cancelled and the window only hides, keeping the same
        /// instance; with an empty log it closes for real.
        /// </summary>
        public void HideWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WindowOpen = false;

            // Assumes DataContext is the ErrorViewModel given to AttachViewModel; any other type
            // throws here.
            ErrorViewModel context = (ErrorViewModel)error.DataContext;

            if (context.ErrorLogs.Count > 0)
            {
                e.Cancel = true;
                error.Hide();
            }
            else
            {
                // Marks the view gone and sets the view model's Visibility string to "Hidden",
                // since the window will be destroyed.
                ViewDestroyed = true;
                context.Visibility = "Hidden";
            }
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }

    /// <summary>
    /// Reuses one attached ProductionViewModel; the window itself is allowed to close.
    /// </summary>
    class WindowProduction : IWindowService
    {
        // Track if window is open or not
        public bool WindowOpen  = false;
        public bool ViewDestroyed = false;

        // Keep a class level variable referencing our window.
        // We will use this later when we want to show / hide the window.
        private Production production;

        public void AttachViewModel(ProductionViewModel vm)
        {
            // Store our window
            production = new Production() { DataContext = vm };
        }

        /// <summary>
        /// Requires AttachViewModel first; after a real close the attached window cannot be shown
        /// again without attaching a new one.
        /// </summary>
        public void CreateWindow()
        {
            // Only show the window if it isn't already open
            // This is to prevent multiple instances of this window being opened
            if (WindowOpen == false)
            {
                production.Closing += HideWindow;
                production.Closed += CloseWindow;
                production.Show();

                WindowOpen = true;
                ViewDestroyed = false;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!production.IsVisible)
            {
                // Bring it to the foreground
                production.Show();
            }

            if (production.WindowState == System.Windows.WindowState.Minimized)
            {
                // Restore to normal window state
                production.WindowState = System.Windows.WindowState.Normal;
            }

            // Activate, focus and bring window to the top
            production.Activate();

            // With this trick, the window will be focused
            production.Topmost = true;
            production.Topmost = false;

            // Focus the window
            production.Focus();
        }

        /// <summary>
        /// Does not cancel closing, so the window is destroyed and ViewDestroyed records that.
        /// </summary>
        public void HideWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WindowOpen = false;
            ViewDestroyed = true;
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }

    /// <summary>
    /// Keeps one packet window alive for the whole session: closing always turns into a hide.
    /// </summary>
    class WindowModbusPacket : IWindowService
    {
        // Track if window is open or not
        public bool WindowOpen = false;
        public bool ViewDestroyed = false;

        // Keep a class level variable referencing our window.
        // We will use this later when we want to show / hide the window.
        private ModbusPacket modbus_packet;

        public void AttachViewModel(ModbusPacketViewModel vm)
        {
            // Store our window
            modbus_packet = new ModbusPacket() { DataContext = vm };
        }

        /// <summary>
        /// The window is only ever hidden, so handlers are removed before they are added again on
        /// each reopen.
        /// </summary>
        public void CreateWindow()
        {
            // Only show the window if it isn't already open
            // This is to prevent multiple instances of this window being opened
            if (WindowOpen == false)
            {
                modbus_packet.Closing -= HideWindow;
                modbus_packet.Closed -= CloseWindow;
                modbus_packet.Closing += HideWindow;
                modbus_packet.Closed += CloseWindow;

                modbus_packet.Show();

                WindowOpen = true;
                ViewDestroyed = false;
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (!modbus_packet.IsVisible)
            {
                // Bring it to the foreground
                modbus_packet.Show();
            }

            if (modbus_packet.WindowState == System.Windows.WindowState.Minimized)
            {
                // Restore to normal window state
                modbus_packet.WindowState = System.Windows.WindowState.Normal;
            }

            // Activate, focus and bring window to the top
            modbus_packet.Activate();

            // With this trick, the window will be focused
            modbus_packet.Topmost = true;
            modbus_packet.Topmost = false;

            // Focus the window
            modbus_packet.Focus();
        }

        /// <summary>
        /// Always cancels the close, so the window object is never destroyed and ViewDestroyed
        /// stays false.
        /// </summary>
        public void HideWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WindowOpen = false;

            e.Cancel = true;
            modbus_packet.Hide();
        }

        public void CloseWindow(object sender, EventArgs e)
        {
            WindowOpen = false;
        }
    }
}
