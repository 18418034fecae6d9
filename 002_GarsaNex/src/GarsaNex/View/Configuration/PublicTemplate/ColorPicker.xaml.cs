/*
 * Code-behind for a palette of color swatches. Each RadioButton found under PickerGrid gets a
 * generated template whose Border shows that button's background. When checked, the border turns
 * black and its background becomes the PickedMask brush. While PickerGrid is disabled, it shows a
 * white border on a transparent background. Picking a swatch stores the swatch's element name in
 * ColorName and the text of its "<name>Color" brush resource in ColorValue, while AfterLoadUI does
 * the reverse and checks the swatch named by ColorName. The two trigger objects are built once and
 * shared by every generated template.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace GarsaNex.View.Configuration.PublicTemplate
{
    /// <summary>
    /// ColorPicker.xaml 的交互逻辑
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// Built once in the constructor and added to every swatch template; its setters only
        /// resolve because each template's root Border is named "Border".
        /// </summary>
        private Trigger ColorSelectedTrigger;
        private DataTrigger ColorUnselectedTrigger;

        public ColorPicker()
        {
            InitializeComponent();
            // Both triggers must exist before the InitPicker loop adds them to templates, and they
            // must follow InitializeComponent because InitTrigger looks up the PickedMask resource
            // and the loop walks PickerGrid from the XAML.
            ColorSelectedTrigger = InitTrigger();
            ColorUnselectedTrigger = InitDataTrigger();
            // Set the radio button template with an Trigger for drawing border around it on check.
            foreach (RadioButton rb in FindVisualChildren<RadioButton>(PickerGrid))
            {
                InitPicker(rb);
            }
            // L2P5 starts checked; AfterLoadUI can later check the swatch named by ColorName
            // instead.
            L2P5.IsChecked = true;
        }

        /// <summary>
        /// Selected Border Style
        /// </summary>
        /// <returns></returns>
        Trigger InitTrigger()
        {
            Trigger tg = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
            Setter setBorderBrush = new Setter
            {
                TargetName = "Border",
                Property = Border.BorderBrushProperty,
                Value = new SolidColorBrush(Colors.Black)
            };
            tg.Setters.Add(setBorderBrush);
            Setter setBackground = new Setter();
            // FindResource throws when PickedMask cannot be found, while a resource of another
            // type makes the as-cast set a null background.
            VisualBrush visualBrush = this.FindResource("PickedMask") as VisualBrush;
            setBackground.TargetName = "Border";
            setBackground.Property = Border.BackgroundProperty;
            setBackground.Value = visualBrush;
            tg.Setters.Add(setBackground);
            return tg;
        }

        DataTrigger InitDataTrigger()
        {
            Setter setBorderBrush = new Setter
            {
                TargetName = "Border",
                Property = Border.BorderBrushProperty,
                Value = new SolidColorBrush(Colors.White)
            };
            Setter setBackground = new Setter
            {
                TargetName = "Border",
                Property = Border.BackgroundProperty,
                Value = new SolidColorBrush(Colors.Transparent)
            };
            DataTrigger dataTrigger = new DataTrigger();
            // ElementName binding to PickerGrid.IsEnabled, so the trigger fires when the grid is
            // disabled.
            dataTrigger.Binding = new System.Windows.Data.Binding() { ElementName = "PickerGrid",Path = new PropertyPath("IsEnabled") };
            dataTrigger.Value = false;
            dataTrigger.Setters.Add(setBorderBrush);
            dataTrigger.Setters.Add(setBackground);
            return dataTrigger;
        }

        /// <summary>
        /// ColorName holds a swatch element name (see PickColor), so FindName maps it back to that
        /// RadioButton; an unknown name returns null and is ignored, and a null ColorName leaves
        /// the current check alone.
        /// </summary>
        public void AfterLoadUI(object sender,RoutedEventArgs e)
        {
            if (this.ColorName != null)
            {
                RadioButton rb = (RadioButton)this.FindName(this.ColorName);
                if(rb != null)
                {
                    rb.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// All three properties bind two-way by default, so a XAML binding to them writes picks
        /// back to its source without setting Mode.
        /// </summary>
        public static readonly DependencyProperty BooleanProperty =DependencyProperty.Register("IsEnabled", typeof(bool), typeof(ColorPicker),new FrameworkPropertyMetadata() { BindsTwoWayByDefault = true});

        public static readonly DependencyProperty ColorNameProperty = DependencyProperty.Register("ColorName", typeof(string), typeof(ColorPicker), new FrameworkPropertyMetadata() { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty ColorValueProperty = DependencyProperty.Register("ColorValue", typeof(string), typeof(ColorPicker), new FrameworkPropertyMetadata() { BindsTwoWayByDefault = true });

        /// <summary>
        /// 设置或者获取当前控件是否可编辑
        /// </summary>
        public bool IsEnabled
        {
            get => (bool)GetValue(BooleanProperty);
            set => SetValue(BooleanProperty, value);
        }

        /// <summary>
        /// 彩色的名字
        /// </summary>
        public string ColorName
        {
            get { return (string)GetValue(ColorNameProperty); }
            set { SetValue(ColorNameProperty, value); }
        }

        /// <summary>
        /// 彩色的Value
        /// </summary>
        public string ColorValue
        {
            get { return (string)GetValue(ColorValueProperty); }
            set { SetValue(ColorValueProperty, value); }
        }

        private static string ColorSuffix = "Color";

        /// <summary>
        /// 当 ColorPic 被选中时触发的回调事件，
        /// 用来获得选中的颜色的名称和颜色值
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件参数</param>
        public void PickColor(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            ColorName = rb.Name;
            // The resource key is the element name plus ColorSuffix, e.g. swatch L2P5 reads
            // resource "L2P5Color"; SolidColorBrush.ToString gives the color as "#AARRGGBB" text.
            SolidColorBrush brush = (SolidColorBrush)this.FindResource(ColorName + ColorSuffix);
            ColorValue = brush.ToString();
        }

        private FrameworkElementFactory InitFrameworkElementFactory(RadioButton targetElem)
        {
            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.Name = "Border";
            // uiElem only supplies the 1.0 opacity value set on the border below.
            UIElement uiElem = new UIElement();
            uiElem.Opacity = 1.0;
            // Width, height and background are copied from the RadioButton when the template is
            // built, not bound, so later changes to those properties on the button do not reach
            // the Border.
            borderFactory.SetValue(Border.WidthProperty, targetElem.Width);
            borderFactory.SetValue(Border.HeightProperty, targetElem.Height);
            borderFactory.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Colors.White));
            borderFactory.SetValue(Border.BackgroundProperty, targetElem.Background);
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(2.0));
            borderFactory.SetValue(Border.OpacityProperty, uiElem.Opacity);
            borderFactory.SetValue(Border.SnapsToDevicePixelsProperty, true);
            return borderFactory;
        }

        /// <summary>
        /// 初始化调色板
        /// </summary>
        /// <param name="colorControl"></param>
        void InitPicker(object colorControl)
        {
            RadioButton checkbox = colorControl as RadioButton;
            ControlTemplate cntTemp = new ControlTemplate(typeof(RadioButton));
            cntTemp.VisualTree = this.InitFrameworkElementFactory(checkbox);
            cntTemp.Triggers.Add(ColorSelectedTrigger);
            // Added after the checked trigger, so when a checked swatch sits in a disabled grid
            // this trigger's white border and transparent background win.
            cntTemp.Triggers.Add(ColorUnselectedTrigger);
            checkbox.Template = cntTemp;

        }

        /// <summary>
        /// 寻找子控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Depth-first, pre-order walk that also descends into matching children, so nested
                // matches are yielded too; results are produced lazily while the caller
                // enumerates.
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
