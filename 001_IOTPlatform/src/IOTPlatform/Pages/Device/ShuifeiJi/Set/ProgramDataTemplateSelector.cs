/*
 * Chooses one of three Xamarin.Forms templates for each list item from its ProgramType and
 * TriggerMode. Anything that is not an SFJRoundingComminProgramModel, null included, gets the
 * common template.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    public class ProgramDataTemplateSelector:DataTemplateSelector
    {

        public DataTemplate CommonDataTemplate { get; set; }
        public DataTemplate CommonLinkDataTemplate { get; set; }
        public DataTemplate RoundingDataTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var model = item as Model.SFJRoundingComminProgramModel;
            if (model == null)
            {
                return CommonDataTemplate;
            }
            else
            {
                // ProgramType 0 is checked first, so such items get the rounding template whatever
                // their TriggerMode.
                if(model.ProgramType == 0)
                {
                    return RoundingDataTemplate;
                }
                else
                {
                    // Only a positive TriggerMode picks the link template. Zero or a negative
                    // value gives the common one.
                    if (model.TriggerMode > 0)
                    {
                        return CommonLinkDataTemplate;
                    }
                    else
                    {
                        return CommonDataTemplate;
                    }
                }
               
            }
        }
    }
}
