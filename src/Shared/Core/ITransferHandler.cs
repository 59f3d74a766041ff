/*
 * Declares an internal contract for a transfer tied to a row ID and an AES key, with validity,
 * pause, resume, cancel and transfer calls.
 */
namespace Ghost.Shared.Core
{
    interface ITransferHandler
    {
        int GetRowID();
        byte[] AESKey(); 

        bool IsValid();
        bool Pause(); 
        bool Resume();
        bool Cancel();
        bool Transfer();
    }
}
