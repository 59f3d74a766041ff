namespace Ghost.Shared.Core
{
    interface ITransferHandler
    {
        int GetRowID();
        byte[] ASEKey(); 

        bool IsValid();
        bool Pause(); 
        bool Resume();
        bool Cancel();
        bool Transfer();
    }
}
