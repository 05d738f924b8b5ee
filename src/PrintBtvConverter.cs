/*
 * Turns a DeviceConnectionStatus into the caption of a print button for WPF binding. The
 * constructor reads three captions from resources once, and Convert picks one of them on every
 * call. Binding works one way only.
 */
using System;
using System.Windows.Data;
using Win7UI.Infrastructure;

namespace Prism.Modules.File
{
    [ValueConversion(typeof(DeviceConnectionStatus), typeof(string))]
    public class PrintBtvConverter : IValueConverter
    {
        /// <summary>
        /// The field names go by button role, not resource key: the cancel caption comes from the
        /// sending resource.
        /// </summary>
        private static readonly string PRINT_RESOURCE_ID = "DEVCIE_STATE_PRINT";
        private static readonly string CONNECT_RESOURCE_ID = "DEVCIE_STATE_CONNECTING";
        private static readonly string CANCEL_RESOURCE_ID = "DEVCIE_STATE_SENDING";

        /// <summary>
        /// These are cached per instance, so a changed resource shows only in converters built
        /// afterwards.
        /// </summary>
        private string print;
        private string connect;
        private string cancel;

        public PrintBtvConverter()
        {
            Initialize();
        }

        private void Initialize()
        {
            this.print = CommData.GetStringFromResource(PRINT_RESOURCE_ID);
            this.connect = CommData.GetStringFromResource(CONNECT_RESOURCE_ID);
            this.cancel = CommData.GetStringFromResource(CANCEL_RESOURCE_ID);
        }

        #region IValueConverter àʓ

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a boxed DeviceConnectionStatus. Null throws NullReferenceException,
            // and any other type throws InvalidCastException.
            DeviceConnectionStatus status = (DeviceConnectionStatus) value;
            switch(status)
            {
                // A connected device is sending, so the button shows the cancel caption.
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTED:
                    return this.cancel;
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTING:
                    return this.connect;
                // Both disconnected states and an unavailable device show the print caption.
                case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT:
                    return this.print;
                case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECTING:
                case DeviceConnectionStatus.DEVCIE_STATA_UNAVAILABLE:
                    return this.print;
                // Undefined numeric values end here and throw.
                default:
                    throw new System.ArgumentException("BtnTextConverter");
            }
        }

        /// <summary>
        /// A caption cannot be turned back into a status.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
        #endregion 
    }
}
