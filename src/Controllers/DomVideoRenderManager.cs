using System.Windows;

namespace lansaTor.Controllers
{
    /// <summary>
    /// 视频渲染位置的附加属性：Slot 标记承载视频的容器，Label 标记其名称标签。
    /// </summary>
    public static class DomVideoRenderManager
    {
        public static readonly DependencyProperty SlotProperty = DependencyProperty.RegisterAttached(
            "Slot", typeof(string), typeof(DomVideoRenderManager), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.RegisterAttached(
            "Label", typeof(string), typeof(DomVideoRenderManager), new PropertyMetadata(null));

        public static string GetSlot(DependencyObject element)
        {
            return (string)element.GetValue(SlotProperty);
        }

        public static void SetSlot(DependencyObject element, string value)
        {
            element.SetValue(SlotProperty, value);
        }

        public static string GetLabel(DependencyObject element)
        {
            return (string)element.GetValue(LabelProperty);
        }

        public static void SetLabel(DependencyObject element, string value)
        {
            element.SetValue(LabelProperty, value);
        }
    }
}
