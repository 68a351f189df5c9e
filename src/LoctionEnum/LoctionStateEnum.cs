namespace Socket测试工具.LoctionEnum
{
    /// <summary>
    /// Values are explicit; renumbering changes what any stored number means.
    /// </summary>
    public enum LoctionStateEnum
    {
        /// <summary>
        /// 锁定
        /// </summary>
        LocationState_Lock = 0,
        /// <summary>
        /// 空闲
        /// </summary>
        LocationState_Empty = 1,
        /// <summary>
        /// 有货
        /// </summary>
        LocationState_Stored = 2,
        /// <summary>
        /// 关闭
        /// </summary>
        LocationState_Close = 3,
        /// <summary>
        /// 待沉浸
        /// </summary>
        LocationState_Wait = 4,
        /// <summary>
        /// 异常
        /// </summary>
        LocationState_Err = 5,

        /// <summary>
        /// 挂放线 空闲孔位
        /// </summary>
        GFBlanking = 6,
    }
}
