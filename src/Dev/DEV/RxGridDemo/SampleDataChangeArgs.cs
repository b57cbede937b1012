/*
 * Keeps one shared PropertyChangedEventArgs per sample-data property name, so a notification can
 * pass a cached instance instead of allocating a new one each time. Sharing is possible because
 * PropertyName is read-only, so no handler can change a cached instance. Each string must match
 * its property's name exactly, since handlers compare on PropertyName.
 */
using System.ComponentModel;

namespace JalveTec.Dev.DEV.RxGridDemo
{
    /// <summary>
    /// SampleData 속성 알림 인자 캐시: 속성마다 PropertyChangedEventArgs 하나를 만들어 두고 다시 씁니다.
    /// </summary>
    internal static class SampleDataChangeArgs
    {
        /// <summary>
        /// Static readonly initializers run once, when the class is first used, and every later
        /// notification reuses the same objects.
        /// </summary>
        internal static readonly PropertyChangedEventArgs ItemID = new PropertyChangedEventArgs("ItemID");
        internal static readonly PropertyChangedEventArgs ItemCode = new PropertyChangedEventArgs("ItemCode");
        internal static readonly PropertyChangedEventArgs ItemName = new PropertyChangedEventArgs("ItemName");
        internal static readonly PropertyChangedEventArgs Item = new PropertyChangedEventArgs("Item");
        internal static readonly PropertyChangedEventArgs Index = new PropertyChangedEventArgs("Index");
        internal static readonly PropertyChangedEventArgs KoreaName = new PropertyChangedEventArgs("KoreaName");
        internal static readonly PropertyChangedEventArgs KWord = new PropertyChangedEventArgs("KWord");
        internal static readonly PropertyChangedEventArgs Name = new PropertyChangedEventArgs("Name");
        internal static readonly PropertyChangedEventArgs Color = new PropertyChangedEventArgs("Color");
        internal static readonly PropertyChangedEventArgs Industry = new PropertyChangedEventArgs("Industry");
        /// <summary>
        /// The lowercase spellings from country through usZip must stay exactly as the properties
        /// are spelled. Changing the case produces a different PropertyName string, which handlers
        /// that compare names exactly will not match.
        /// </summary>
        internal static readonly PropertyChangedEventArgs country = new PropertyChangedEventArgs("country");
        internal static readonly PropertyChangedEventArgs cityPrefix = new PropertyChangedEventArgs("cityPrefix");
        internal static readonly PropertyChangedEventArgs citySuffix = new PropertyChangedEventArgs("citySuffix");
        internal static readonly PropertyChangedEventArgs secondaryAddress = new PropertyChangedEventArgs("secondaryAddress");
        internal static readonly PropertyChangedEventArgs usCity = new PropertyChangedEventArgs("usCity");
        internal static readonly PropertyChangedEventArgs usCounty = new PropertyChangedEventArgs("usCounty");
        internal static readonly PropertyChangedEventArgs canadianZip = new PropertyChangedEventArgs("canadianZip");
        internal static readonly PropertyChangedEventArgs usZip = new PropertyChangedEventArgs("usZip");
        internal static readonly PropertyChangedEventArgs Sport = new PropertyChangedEventArgs("Sport");
        internal static readonly PropertyChangedEventArgs Remark = new PropertyChangedEventArgs("Remark");
        /// <summary>
        /// FrDate, MyDate and ToDate each have their own instance. A change that affects several of
        /// these properties needs one notification per name.
        /// </summary>
        internal static readonly PropertyChangedEventArgs FrDate = new PropertyChangedEventArgs("FrDate");
        internal static readonly PropertyChangedEventArgs MyDate = new PropertyChangedEventArgs("MyDate");
        internal static readonly PropertyChangedEventArgs ToDate = new PropertyChangedEventArgs("ToDate");
        internal static readonly PropertyChangedEventArgs Total = new PropertyChangedEventArgs("Total");
        internal static readonly PropertyChangedEventArgs Price = new PropertyChangedEventArgs("Price");
        /// <summary>
        /// MyItem and MyItemID are separate names, so raising one does not announce the other.
        /// </summary>
        internal static readonly PropertyChangedEventArgs MyItem = new PropertyChangedEventArgs("MyItem");
        internal static readonly PropertyChangedEventArgs MyItemID = new PropertyChangedEventArgs("MyItemID");
    }
}
