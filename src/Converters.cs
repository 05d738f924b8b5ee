/*
 * Two one-way WPF converters turn a bound DeviceConnectionStatus into UI values:
 * PrintProgressConverter into a Visibility, and PrintLbvConverter into a localized label. Both
 * unbox the bound value directly and throw from ConvertBack, so they only fit one-way bindings
 * whose source is that enum.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Win7UI.Infrastructure;

namespace Prism.Modules.File
{
    [ValueConversion(typeof(DeviceConnectionStatus), typeof(Visibility))]
    public class PrintProgressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a boxed DeviceConnectionStatus: a null value throws
            // NullReferenceException, and any other type throws InvalidCastException.
            DeviceConnectionStatus status = (DeviceConnectionStatus)value;

            switch (status)
            {
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTED:
                    return Visibility.Visible;
            }
            // Every state except DEVCIE_STATE_CONNECTED falls through to Hidden rather than
            // Collapsed, so the element keeps its layout space while invisible.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    } 

    /// <summary>
    /// Maps print state to label text. DISCONNECT, DISCONNECTING and UNAVAILABLE all read as
    /// disconnected.
    /// </summary>
    [ValueConversion(typeof(DeviceConnectionStatus), typeof(string))]
    public class PrintLbvConverter : IValueConverter
    {
        private static readonly string PRINT_RESOURCE_ID = "STATUS_PRINTING";
        private static readonly string DISCONNECT_RESOURCE_ID = "STATUS_DISCONNECTED";
        private static readonly string CONNECT_RESOURCE_ID = "STATUS_CONNECTING";
        private string print;
        private string disconnect;
        private string connect;

        /// <summary>
        /// The three labels are read from resources once, here, so an instance keeps returning the
        /// strings it read when it was constructed.
        /// </summary>
        public PrintLbvConverter()
        {
            Initialize();
        }

        private void Initialize()
        {
            print = CommData.GetStringFromResource(PRINT_RESOURCE_ID);
            disconnect = CommData.GetStringFromResource(DISCONNECT_RESOURCE_ID);
            connect = CommData.GetStringFromResource(CONNECT_RESOURCE_ID);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DeviceConnectionStatus status = (DeviceConnectionStatus)value;

            switch (status)
            {
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTED:
                    // The connected state shows the printing text because FileProfileService moves
                    // to this state on every print progress event.
                    return print;
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTING:
                    return connect;
                case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT:
                    return disconnect;
                case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECTING:
                case DeviceConnectionStatus.DEVCIE_STATA_UNAVAILABLE:
                    return disconnect;
                default:
                    // Any value outside the enum throws.
                    throw new ArgumentException("BtnTextConverter");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
