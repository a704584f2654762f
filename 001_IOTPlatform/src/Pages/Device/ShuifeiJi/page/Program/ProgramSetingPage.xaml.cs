/*
 * Lets the user edit a device's program parameters and saves them through the ShuifeiViewModel
 * taken from the page's BindingContext. The constructor binds each ProgramUserControl two-way to a
 * view-model property, so edits write straight into the view model. Data is saved in four ways: on
 * back navigation, from the save button, from the top-right button after a confirmation dialog,
 * and through the IDataUpdatable methods. DefaultCommand asks for confirmation and then resets a
 * program model chosen by ProgramText.
 */
using IOTPlatform.Models;
using IOTPlatform.Services;
using IOTPlatform.UserControls;
using IOTPlatform.ViewModels.Device;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {
        ShuifeiViewModel dataContext;
        public ProgramSetingPage()
        {
            InitializeComponent();

            Debug.WriteLine("11111111111");
            // This cast runs after InitializeComponent, so it relies on the XAML having set
            // BindingContext. If the context is not a ShuifeiViewModel, dataContext is null and
            // every binding below gets a null source.
            dataContext = this.BindingContext as ShuifeiViewModel;

            ProgramUserControl1.XDChange += ProgramUserControl1_XDChange;

            foreach (var c in ProgramUnit.Children)
            {
                if (c is ProgramUserControl puc)
                {
                    // The "Value" path given here is replaced by puc.ValuePath three lines down,
                    // so each child's own ValuePath decides which view-model property it edits.
                    Binding bind = new Binding("Value");
                    bind.Source = dataContext;
                    bind.Mode = BindingMode.TwoWay;
                    bind.Path = puc.ValuePath;
                    puc.SetBinding(ProgramUserControl.ValueProperty, bind);

                }
            }
            // These controls sit outside the ProgramUnit loop, so they bind to fixed nested paths,
            // such as the Value of the ProgramStart member.
            ProgramStar.SetBinding(ProgramUserControl.ValueProperty, new Binding("ProgramStart.Value", BindingMode.TwoWay, source: dataContext));

            ProgramF3.SetBinding(ProgramUserControl.ValueProperty, new Binding("RunTableModel.F3", BindingMode.TwoWay, source: dataContext));
            ProgramF6.SetBinding(ProgramUserControl.ValueProperty, new Binding("RunTableModel.F6", BindingMode.TwoWay, source: dataContext));

            ProgramZ8.SetBinding(ProgramUserControl.ValueProperty, new Binding("ProgramCheckCycle.Value", BindingMode.TwoWay, source: dataContext));

            SensorLevel1.SetBinding(ProgramUserControl.ValueProperty, new Binding("SensorLevel1.Value", BindingMode.TwoWay, source: dataContext));
            SensorLevel2.SetBinding(ProgramUserControl.ValueProperty, new Binding("SensorLevel2.Value", BindingMode.TwoWay, source: dataContext));
            SensorLevel3.SetBinding(ProgramUserControl.ValueProperty, new Binding("SensorLevel3.Value", BindingMode.TwoWay, source: dataContext));



        }
        /// <summary>
        /// 修改泵体的X，D属性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgramUserControl1_XDChange(object? sender, EventArgs e)
        {
            if (sender is ProgramUserControl puc)
            {

            }
        }

        /// <summary>
        /// 返回时保存到数据库
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // SaveData wraps a synchronous call in an already-completed task, so the save finishes
            // before the base handler decides whether to navigate back.
            this.SaveData();
            Debug.WriteLine($"保存当前页：{this}");
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// 返回默认值
        /// </summary>
        private async void DefaultCmd()
        {
            var ret = await MessageBox.Show3Async(Message: $"是否需要将参数重置为默认值？");
            if (MessageBoxResult.Positive == ret)
            {
                IProgramBase? pb = null;
                // A value that is not a defined member of the enum is first replaced with PROC1,
                // so the switch then takes the PROC1 branch.
                if (!Enum.IsDefined(typeof(ProgramNumberEnum), (ProgramNumberEnum)dataContext.ProgramText.Value))
                    dataContext.ProgramText.Value = (short)ProgramNumberEnum.PROC1;

                switch ((ProgramNumberEnum)dataContext.ProgramText.Value)
                {
                    case ProgramNumberEnum.ALL:
                        break;
                    case ProgramNumberEnum.PROC1:
                        // The model comes from the page's BindingContext, not from dataContext,
                        // and pb stays null if the context is not of this type.
                        pb = this.BindingContext as Proc1Model;
                        break;
                    case ProgramNumberEnum.PROC2:
                        pb = this.BindingContext as Proc2Model;
                        break;
                    case ProgramNumberEnum.PROC3:
                        break;
                    case ProgramNumberEnum.PROC4:
                        pb = this.BindingContext as Proc4Model;
                        break;
                    case ProgramNumberEnum.PROC5:
                        break;
                    case ProgramNumberEnum.PROC6:
                        break;
                    default:
                        break;
                }
                // ALL, PROC3, PROC5, PROC6 and the default case leave pb null, so the reset is
                // skipped for them.
                pb?.GoReset();
                Debug.WriteLine($"当前Programmodel:{pb}");
            }
        }

        /// <summary>
        /// 点击保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveBnt_Tapped(object sender, EventArgs e)
        {
            // The bool returned by the view model is ignored here.
            this.dataContext.SaveData();
        }

        /// <summary>
        /// 右上角按钮操作方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DefaultBnt_Tapped(object sender, EventArgs e)
        {
            try
            {
                var view = sender as View;
                // On a green view, any answer except Negative saves. A numeric StyleId such as "3"
                // calls SaveData(3); any other StyleId saves everything.
                if (view != null && view.BackgroundColor == Color.Green)
                {
                    var ret = await MessageBox.Show3Async($"是否需要保存该参数类型？\r\n{view.StyleId}");
                    if (ret != MessageBoxResult.Negative)
                    {
                        if (int.TryParse(view.StyleId, out int did))
                            dataContext.SaveData(did);
                        else
                            dataContext.SaveData();
                    }
                }
                else
                {
                    // On any other view, Positive saves everything. Another answer that is not
                    // Negative saves only the parsed StyleId, and nothing is saved when the view
                    // is null or its StyleId is not numeric.
                    var ret = await MessageBox.Show3Async($"是否需要保存该参数类型？\r\n{view?.StyleId}");
                    if (ret != MessageBoxResult.Negative)
                    {
                        if (ret == MessageBoxResult.Positive) dataContext.SaveData();
                        else
                            if (int.TryParse(view?.StyleId, out int did))
                            dataContext.SaveData(did);

                    }
                }
            }
            catch (Exception ex)
            {
                // The handler is async void, so exceptions from the dialog or the save are caught
                // and only written to debug output.
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// 重置默认值的命令
        /// </summary>
        public System.Windows.Input.ICommand DefaultCommand => new Command(obj =>
        {
            // The command parameter is ignored. Because DefaultCmd is async void, execution
            // returns before the dialog is answered.
            this.DefaultCmd();
        });


        /// <summary>
        /// 保存数据到数据库
        /// </summary>
        /// <returns></returns>
        public async ValueTask<bool> SaveData()
        {
            return await Task.FromResult(this.dataContext.SaveData());
        }
        /// <summary>
        /// 保存数据到内存
        /// </summary>
        /// <returns></returns>
        public async ValueTask<bool> DataToModel()
        {
            // The same completed-task pattern as SaveData, so ToModel runs synchronously and its
            // result is passed through unchanged.
            return await Task.FromResult(this.dataContext.ToModel());
        }
    }
}
