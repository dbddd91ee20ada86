/*
 * Extends the WPF Image so that disabling it turns its picture grey and switches its tooltip from
 * OnTitle to OffTitle, and enabling it reverses both. A static constructor attaches a callback to
 * IsEnabled. On disable the callback reloads the bitmap from the source URI, shows a Gray32Float
 * conversion and keeps the original as an opacity mask. On enable it unwraps the converted bitmap
 * back to its source, while OnInitialized only sets the first tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IPO_SO.EdControls
{
    /// <summary>
    /// изображение, которое меняет внешний вид в зависимости от статуса доступности
    /// </summary>
    internal sealed class EdImage : Image
    {
        static EdImage()
        {
            // позволит не терять работу триггеров для свойства доступности из-за использования данного класса
            IsEnabledProperty.OverrideMetadata(typeof(EdImage)
                , new FrameworkPropertyMetadata(true, OnAutoGreyScaleImageIsEnabledPropertyChanged));
        }

        public EdImage()
        {
        }

        public static readonly DependencyProperty OnTitleProperty = DependencyProperty.Register(
            "OnTitle", typeof(string), typeof(EdImage));
        public static readonly DependencyProperty OffTitleProperty = DependencyProperty.Register(
            "OffTitle", typeof(string), typeof(EdImage));

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Without this the tooltip would not appear while the image is disabled, which is
            // exactly when OffTitle is shown.
            SetValue(ToolTipService.ShowOnDisabledProperty, true);
            // используем OnTitle и OffTitle
            ToolTip = (IsEnabled ? OnTitle : OffTitle);
        }

        public string OnTitle
        {
            get { return (string)GetValue(OnTitleProperty); }
            set { SetValue(OnTitleProperty, value); }
        }

        public string OffTitle
        {
            get { return (string)GetValue(OffTitleProperty); }
            set { SetValue(OffTitleProperty, value); }
        }

        private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            EdImage img = source as EdImage;
            // When Source is null at the moment IsEnabled changes, nothing is updated, not even
            // the tooltip.
            if (img != null && img.Source != null)
            {
                bool isEnabled = Convert.ToBoolean(args.NewValue);
                if (img != null)
                {
                    if (!isEnabled)
                    {
                        img.ToolTip = img.OffTitle;
                        // The grey copy is rebuilt from the string form of Source, so that string
                        // must parse as an absolute URI.
                        BitmapImage bitmapImage = new BitmapImage(new Uri(img.Source.ToString()));
                        img.Source = new FormatConvertedBitmap(bitmapImage, PixelFormats.Gray32Float, null, 0);
                        // Gray32Float has no alpha channel, so the original bitmap is used as the
                        // opacity mask to keep transparent areas transparent.
                        img.OpacityMask = new ImageBrush(bitmapImage);
                    }
                    else
                    {
                        img.ToolTip = img.OnTitle;
                        // Relies on Source still being the FormatConvertedBitmap set by the
                        // disable branch, whose own Source is the reloaded original bitmap.
                        img.Source = ((FormatConvertedBitmap)img.Source).Source;
                        img.OpacityMask = null;
                    }
                }
            }
        }
    }
}
