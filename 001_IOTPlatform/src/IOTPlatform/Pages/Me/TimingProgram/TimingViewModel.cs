/*
 * Lists eight relay channels for a timing program; the selection properties are plain and raise no
 * change notice.
 */
using System.Collections.ObjectModel;
using IOTPlatform.Api.Models;

namespace IOTPlatform.Pages.Me.TimingProgram
{
    /// <summary>
    /// 定时程序：继电器通道
    /// </summary>
    public class TimingViewModel
    {
        public ObservableCollection<Monkey> Monkeys { get; } = new ObservableCollection<Monkey>();

        public Monkey SelectedMonkey { get; set; }

        public object SelectedMonkeys { get; set; }

        public TimingViewModel()
        {
            // Runs from 1 to 8 inclusive; the third item has Name "3" and Value 3.
            for (int i = 1; i <= 8; i++)
            {
                Monkeys.Add(new Monkey { Name = i.ToString(), Value = i });
            }
        }
    }
}
