namespace DebugService
{
    /// <summary>
    /// 写日志的代理方法
    /// </summary>
    /// <param name="str"></param>
    public delegate void LogDelegate(string str);
}
