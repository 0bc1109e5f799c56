// Stand-in for Xamarin.Mac: a sort key and direction, as table headers hand them to the data source.
namespace Foundation
{
    public class NSSortDescriptor : NSObject
    {
        public NSSortDescriptor(string key, bool ascending)
        {
            Key = key;
            Ascending = ascending;
        }

        public string Key { get; }
        public bool Ascending { get; }
    }
}
