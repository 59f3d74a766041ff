// Stand-in for Java.Util.IIterator: walks a Java collection (Firebase's DataSnapshot.Children).
namespace Java.Util
{
    public partial interface IIterator
    {
        bool HasNext { get; }
        Java.Lang.Object Next();
        void Remove();
    }
}
