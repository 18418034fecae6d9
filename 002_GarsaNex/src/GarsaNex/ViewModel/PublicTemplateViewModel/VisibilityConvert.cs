/*
 * Two WPF value converters for the template list bindings: one maps a template's publisher to the
 * visibility of its publisher label, and the other maps the liked flag to an image path. Each
 * ConvertBack reverses its mapping as far as the values allow.
 */
using System;
using System.Windows.Data;
using OSOT.CloudTemplate;
using System.Windows;

namespace GarsaNex.ViewModel.PublicTemplateViewModel
{
    /// <summary>
    /// 将Template的发布者转化为是否展示发布者标签。官方发布则展示，社区网友不展示。
    /// </summary>
    public class PublisherToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// VMware shows the label, Community hides it but keeps its layout space, any other
        /// publisher collapses it, and a value that is not a PublisherType is hidden.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is PublisherType)
            {
                switch((PublisherType)value)
                {
                    case PublisherType.VMware:
                        return Visibility.Visible;
                    case PublisherType.Community:
                        return Visibility.Hidden;

                    default:
                        return Visibility.Collapsed;
                }
            }
            return Visibility.Hidden;
        }

        /// <summary>
        /// Only Visible maps back to VMware; Hidden, Collapsed and values that are not a Visibility
        /// all give Community.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                switch((Visibility)value)
                {
                    case Visibility.Visible:
                        return PublisherType.VMware;

                    case Visibility.Hidden:
                    case Visibility.Collapsed:
                        return PublisherType.Community;
                }
            }
            return PublisherType.Community;
        }
    }

    /// <summary>
    /// 将是否赞这个bool值转化为对应的图片
    /// </summary>
    public class IsLikeConverter : IValueConverter
    {
        /// <summary>
        /// Image paths returned as plain strings for the binding to use.
        /// </summary>
        private const String like = "/Images/Good_Like.png";
        private const String good = "/Images/Good.png";
        /// <summary>
        /// true gives the liked image path and false the plain one; a value that is not a bool
        /// returns UnsetValue so the binding falls back.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return (bool)value ? like : good;
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Only a string equal to the liked path maps back to true; other strings give false and
        /// values that are not strings give UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is String)
            {
                var str = value as String;
                return str.Equals(like) ? true : false;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
