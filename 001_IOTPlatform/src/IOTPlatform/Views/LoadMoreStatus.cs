namespace IOTPlatform.Views
{
    /// <summary>
    /// StatusDefault is 0, so an uninitialised field means not yet loaded.
    /// </summary>
    public enum LoadMoreStatus
    {
        StatusDefault,//未加载
        StatusLoading,//正在加载中
        StatusHasData,//加载完成，还有数据
        StatusNoData  //加载完成，无更多数据
    }
}
