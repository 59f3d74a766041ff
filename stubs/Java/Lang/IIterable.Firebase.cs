// Stand-in for Java.Lang.IIterable, as far as Firebase's DataSnapshot.Children needs it.
namespace Java.Lang
{
    public partial interface IIterable
    {
        Java.Util.IIterator Iterator();
    }
}
