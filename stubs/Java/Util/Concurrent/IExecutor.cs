// Stand-in for Java.Util.Concurrent.IExecutor: only the type AsyncTask.ThreadPoolExecutor has.
namespace Java.Util.Concurrent
{
    public partial interface IExecutor
    {
    }
}
