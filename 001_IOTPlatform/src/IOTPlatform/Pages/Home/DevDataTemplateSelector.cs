/*
 * Chooses a Xamarin.Forms list template per item: a DevGroup with children gets HaschildTemplate,
 * while leaf groups and any other item get UnhaschildTemplate.
 */
using Xamarin.Forms;
using IOTPlatform.DataLogic;

namespace IOTPlatform.Pages.Home
{
    public class DevDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Neither template has a default; if one is left unset, OnSelectTemplate returns null for
        /// the items it covers.
        /// </summary>
        public DataTemplate HaschildTemplate
        {
            get;
            set;
        }

        public DataTemplate UnhaschildTemplate
        {
            get;
            set;
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DevGroup tbTask = item as DevGroup;
            if (tbTask != null)
            {
                // 根据集合中的值用于模板列表中的标签 
                if (tbTask.IsLeaf)
                {
                    // 如果没有子节点
                    return UnhaschildTemplate;
                }
                // 如果有子节点
                return HaschildTemplate;
            }
            // Null items and items that are not DevGroup fall back to the leaf template.
            return UnhaschildTemplate;
        }
    }
}
