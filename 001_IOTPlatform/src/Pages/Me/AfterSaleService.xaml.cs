/*
 * Picks the data template for each list item. An InputImageModel whose TypeId is
 * EnumInput.input_text gets HasInputTemplate, and any other InputImageModel gets HasImageTemplate.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Me
{
    //模板模式
    public class AfterSaleTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HasInputTemplate { get; set; }
        public DataTemplate HasImageTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            InputImageModel inputImage = item as InputImageModel;
            if (inputImage != null)
            {
                if (inputImage.TypeId == EnumInput.input_text)
                {
                    return HasInputTemplate;
                }
                else
                {
                    return HasImageTemplate;
                }
            }
            else
            {
                // A null item, or an object of any other type, falls back to the text template.
                return HasInputTemplate;
            }
        }
    }
    public class InputImageModel
    {
        public EnumInput TypeId { get; set; }
        public string Input {get;set;}
        public ImageSource Image { get; set; }
    }
}
