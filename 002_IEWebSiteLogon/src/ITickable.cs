namespace IEWebSiteLogon
{
    /// <summary>
    /// 一个称为Tick事件的发生器接口
    /// </summary>
    public interface ITickable
    {
        /// <summary>
        /// 发生一个Tick事件
        /// </summary>
        void Tick();
    }
}
