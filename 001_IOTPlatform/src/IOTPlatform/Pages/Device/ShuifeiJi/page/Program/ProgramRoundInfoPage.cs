/*
 * Fetches the current program's rounding groups for this device, copies each into the page's model
 * list and rebinds the list view; any exception shows a short network alert instead.
 */
using System;
using System.Threading.Tasks;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;

namespace IOTPlatform.Pages.Device.ShuifeiJi.page
{
    public partial class ProgramRoundInfoPage
    {
        /// <summary>
        /// 请求当前程序的全部轮灌组
        /// </summary>
        private async Task RequestRoudingGroups()
        {
            try
            {
                // Clearing first keeps repeated calls from duplicating groups from earlier
                // requests.
                m_roundGroupModels.Clear();

                var result = await Iiot.Api.ApiClient.GetInstance().GetSFJRoundProgramGroupsAsync(m_deviceId, m_currentProgram.Id);
                // Only status 0 with a non-null result fills the list; otherwise it stays empty
                // and the view is not rebound.
                if (result.Status == 0 && result.Result != null)
                {
                    foreach (var item in result.Result)
                    {
                        //添加组
                        m_roundGroupModels.Add(new SFJRoundingGroupModel()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            OpenSpan = item.OpenSpan,
                            ValvePoints = item.ValvePoints
                        });
                    }
                    //刷新数据源
                    lvwDevices.ItemsSource = null;
                    // Resetting to null first makes the view re-read the same list object, which
                    // reassigning the identical reference may not do.
                    lvwDevices.ItemsSource = m_roundGroupModels;
                }
            }
            catch
            {
                // Every exception ends here, not only network failures.
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
