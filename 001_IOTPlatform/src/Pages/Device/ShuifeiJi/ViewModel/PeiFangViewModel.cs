/*
 * Loads a device's water-fertilizer formulas from the API into a bindable list and keeps that list
 * in step with server deletes. The constructor starts the load without awaiting it, so DataList
 * fills in after the request completes. Blank rows are inserted only locally, while deletes go to
 * the server first.
 */
using zaldeVia.Services;
using GalaSoft.MvvmLight;
using Iiot.Api;
using IOTPlatform.Api.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.ViewModel
{
    public class PeiFangViewModel:ViewModelBase
    {
        int m_id;
        ObservableCollection<Formula> m_dataList = new ObservableCollection<Formula>();

        public PeiFangViewModel(int devId)
        {
            m_id = devId;
            RequestFormulaData(devId);
        }

        public ObservableCollection<Formula> DataList {
            get {
                return m_dataList;
            }
            set {
                m_dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        public void AddDataModelView(Formula model)
        {
            // IndexOf gives -1 for an item not in the list, so with a non-empty list the blank row
            // goes in at index 0. With three rows, a model at index 1 gets the new row at index 2,
            // while the last row (index 2) falls through to Add.
            int atIndex = m_dataList.IndexOf(model);
            if (atIndex<m_dataList.Count-1)
            {
                m_dataList.Insert(atIndex+1, new Formula ());
            }
            else
            {
                m_dataList.Add(new Formula());
            }
           
        }

        public async Task<string> DeleteDataModelView(Formula model)
        {
            if (m_dataList.Contains(model))
            {
                return await DeleteFormulaData(m_id,model);
            }
            return "配方不存在";
        }

        public async Task RequestFormulaData(int id)
        {
            try
            {
                ArrayResult<Formula> arrayFormulas = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                // Status 0 counts as success. Rows are appended to whatever the list already
                // holds, because it is not cleared first.
                if (arrayFormulas.Status == 0)
                {
                    if (arrayFormulas.Result != null)
                    {
                        foreach (Formula model in arrayFormulas.Result)
                         {
                            m_dataList.Add(model);
                         }
                    }

                }
                else 
                {
                    DependencyService.Get<IMessage>().ShortAlert(arrayFormulas.Msg);
                }
            }
            catch (Exception)
            {

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task<string> DeleteFormulaData(int devId, Formula model)
        {
            try
            {
                Result result = await ApiClient.GetInstance().DeleteFormulaDataAsync(devId,model.Id);
                if (result.Status == 0)
                {
                    // The local row is removed only after the server accepts the delete, so a
                    // rejected call leaves the list unchanged.
                    m_dataList.Remove(model);
                    return "删除配方成功";
                }
                else
                {
                    return result.Msg;
                }
            }
            catch (Exception)
            {
                // Failures come back as a message string instead of an exception, so the caller
                // receives a string on every path.
                return "您的网络信号弱或网络异常";
            }
        }
    }
}
