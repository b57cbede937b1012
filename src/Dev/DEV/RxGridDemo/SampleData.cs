/*
 * Defines a grid row whose properties each keep a private backing field and call the inherited
 * OnPropertyChanged with a SampleDataChangeArgs member only when the value actually changes. Each
 * setter picks its equality test by type: ordinal comparison for text, == for int, object.Equals
 * for the two object-typed values, Nullable.Equals for the optional dates, and the type's own
 * Equals for DateTime and decimal. Getters return the stored field as is, so a grid reads exactly
 * what was last assigned. No setter validates input or touches another property, so related values
 * such as MyItem and MyItemID change independently.
 */
using Elvavo.RxControls.Data.Entity;
using JalveTec.RxComponents;

namespace JalveTec.Dev.DEV.RxGridDemo
{
    /// <summary>
    /// Bindable grid row: every setter below stores the new value first and only then calls
    /// OnPropertyChanged with the matching SampleDataChangeArgs member, so anything reacting to that call
    /// reads the updated value. A setter given a value equal to the current one stores nothing and
    /// calls nothing, which keeps repeated assignments from a grid edit from causing extra
    /// refreshes.
    /// </summary>
    public class SampleData : BaseEntity
    {
        /// <summary>
        /// A new row holds 0 here, so assigning 0 before any other value stores nothing and raises
        /// no notification; Index and MyItemID behave the same.
        /// </summary>
        public int ItemID
        {
            get => _itemId;
            set
            {
                if (_itemId != value) { _itemId = value; OnPropertyChanged(SampleDataChangeArgs.ItemID); }
            }
        }
        public string ItemCode
        {
            get => _itemCode;
            set
            {
                // Ordinal comparison matches char by char with no case or culture folding, so
                // changing "abc" to "ABC" counts as a change and notifies.
                if (!string.Equals(_itemCode, value, global::System.StringComparison.Ordinal)) { _itemCode = value; OnPropertyChanged(SampleDataChangeArgs.ItemCode); }
            }
        }
        public string ItemName
        {
            get => _itemName;
            set
            {
                if (!string.Equals(_itemName, value, global::System.StringComparison.Ordinal)) { _itemName = value; OnPropertyChanged(SampleDataChangeArgs.ItemName); }
            }
        }
        public object Item
        {
            get => _item;
            set
            {
                // object.Equals returns true for the same reference or two nulls, false if only
                // one side is null, and otherwise calls the stored value's Equals. So a boxed 5
                // replaced by another boxed 5 raises nothing, while two distinct instances of a
                // class that does not override Equals always count as a change.
                if (!object.Equals(_item, value)) { _item = value; OnPropertyChanged(SampleDataChangeArgs.Item); }
            }
        }
        public int Index
        {
            get => _index;
            set
            {
                if (_index != value) { _index = value; OnPropertyChanged(SampleDataChangeArgs.Index); }
            }
        }
        public string KoreaName
        {
            get => _koreaName;
            set
            {
                // Follows the same ordinal rule as ItemCode; any other property added here needs
                // its own SampleDataChangeArgs member passed to the call, or screens bound to it will not refresh.
                if (!string.Equals(_koreaName, value, global::System.StringComparison.Ordinal)) { _koreaName = value; OnPropertyChanged(SampleDataChangeArgs.KoreaName); }
            }
        }
        public string KWord
        {
            get => _kWord;
            set
            {
                if (!string.Equals(_kWord, value, global::System.StringComparison.Ordinal)) { _kWord = value; OnPropertyChanged(SampleDataChangeArgs.KWord); }
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                if (!string.Equals(_name, value, global::System.StringComparison.Ordinal)) { _name = value; OnPropertyChanged(SampleDataChangeArgs.Name); }
            }
        }
        public string Color
        {
            get => _color;
            set
            {
                if (!string.Equals(_color, value, global::System.StringComparison.Ordinal)) { _color = value; OnPropertyChanged(SampleDataChangeArgs.Color); }
            }
        }
        public string Industry
        {
            get => _industry;
            set
            {
                if (!string.Equals(_industry, value, global::System.StringComparison.Ordinal)) { _industry = value; OnPropertyChanged(SampleDataChangeArgs.Industry); }
            }
        }
        /// <summary>
        /// This name and the lower-case ones after it are passed on through SampleDataChangeArgs unchanged, so
        /// renaming a property without renaming its SampleDataChangeArgs member breaks the pairing.
        /// </summary>
        public string country
        {
            get => _country;
            set
            {
                if (!string.Equals(_country, value, global::System.StringComparison.Ordinal)) { _country = value; OnPropertyChanged(SampleDataChangeArgs.country); }
            }
        }
        public string cityPrefix
        {
            get => _cityPrefix;
            set
            {
                if (!string.Equals(_cityPrefix, value, global::System.StringComparison.Ordinal)) { _cityPrefix = value; OnPropertyChanged(SampleDataChangeArgs.cityPrefix); }
            }
        }
        public string citySuffix
        {
            get => _citySuffix;
            set
            {
                if (!string.Equals(_citySuffix, value, global::System.StringComparison.Ordinal)) { _citySuffix = value; OnPropertyChanged(SampleDataChangeArgs.citySuffix); }
            }
        }
        public string secondaryAddress
        {
            get => _secondaryAddress;
            set
            {
                if (!string.Equals(_secondaryAddress, value, global::System.StringComparison.Ordinal)) { _secondaryAddress = value; OnPropertyChanged(SampleDataChangeArgs.secondaryAddress); }
            }
        }
        public string usCity
        {
            get => _usCity;
            set
            {
                if (!string.Equals(_usCity, value, global::System.StringComparison.Ordinal)) { _usCity = value; OnPropertyChanged(SampleDataChangeArgs.usCity); }
            }
        }
        public string usCounty
        {
            get => _usCounty;
            set
            {
                if (!string.Equals(_usCounty, value, global::System.StringComparison.Ordinal)) { _usCounty = value; OnPropertyChanged(SampleDataChangeArgs.usCounty); }
            }
        }
        public string canadianZip
        {
            get => _canadianZip;
            set
            {
                if (!string.Equals(_canadianZip, value, global::System.StringComparison.Ordinal)) { _canadianZip = value; OnPropertyChanged(SampleDataChangeArgs.canadianZip); }
            }
        }
        public string usZip
        {
            get => _usZip;
            set
            {
                if (!string.Equals(_usZip, value, global::System.StringComparison.Ordinal)) { _usZip = value; OnPropertyChanged(SampleDataChangeArgs.usZip); }
            }
        }
        public string Sport
        {
            get => _sport;
            set
            {
                if (!string.Equals(_sport, value, global::System.StringComparison.Ordinal)) { _sport = value; OnPropertyChanged(SampleDataChangeArgs.Sport); }
            }
        }
        public string Remark
        {
            get => _remark;
            set
            {
                if (!string.Equals(_remark, value, global::System.StringComparison.Ordinal)) { _remark = value; OnPropertyChanged(SampleDataChangeArgs.Remark); }
            }
        }
        public global::System.Nullable<global::System.DateTime> FrDate
        {
            get => _frDate;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against any date as
                // unequal, so clearing an already empty FrDate is silent while clearing a set one
                // notifies. ToDate behaves the same, and nothing here checks that FrDate comes
                // before ToDate.
                if (!global::System.Nullable.Equals(_frDate, value)) { _frDate = value; OnPropertyChanged(SampleDataChangeArgs.FrDate); }
            }
        }
        public global::System.DateTime MyDate
        {
            get => _myDate;
            set
            {
                // DateTime equality compares only the tick count and ignores Kind, so replacing a
                // Local value with a Utc value of the same ticks keeps the old value, including
                // its Kind, and raises nothing. Because this property is not nullable, a new row
                // holds DateTime.MinValue rather than an empty date.
                if (!global::System.DateTime.Equals(_myDate, value)) { _myDate = value; OnPropertyChanged(SampleDataChangeArgs.MyDate); }
            }
        }
        public global::System.Nullable<global::System.DateTime> ToDate
        {
            get => _toDate;
            set
            {
                if (!global::System.Nullable.Equals(_toDate, value)) { _toDate = value; OnPropertyChanged(SampleDataChangeArgs.ToDate); }
            }
        }
        public decimal Total
        {
            get => _total;
            set
            {
                // decimal.Equals compares numeric value, not scale: assigning 1.00m over a stored
                // 1.0m counts as equal, so the field keeps 1.0m and a column that shows trailing
                // zeros keeps its old text. Price follows the same rule.
                if (!decimal.Equals(_total, value)) { _total = value; OnPropertyChanged(SampleDataChangeArgs.Total); }
            }
        }
        public decimal Price
        {
            get => _price;
            set
            {
                if (!decimal.Equals(_price, value)) { _price = value; OnPropertyChanged(SampleDataChangeArgs.Price); }
            }
        }
        public RxMES.Core.Model.MM.ItemMaster MyItem
        {
            get => _myItem;
            set
            {
                // Uses the same object.Equals test as Item, so whether a different ItemMaster
                // holding matching data counts as a change depends on how ItemMaster defines
                // Equals. This setter leaves MyItemID and its notification untouched.
                if (!object.Equals(_myItem, value)) { _myItem = value; OnPropertyChanged(SampleDataChangeArgs.MyItem); }
            }
        }
        public int MyItemID
        {
            get => _myItemId;
            set
            {
                // Set on its own; assigning an ID here does not load or replace MyItem, so code
                // that needs both in step must assign both.
                if (_myItemId != value) { _myItemId = value; OnPropertyChanged(SampleDataChangeArgs.MyItemID); }
            }
        }

        /// <summary>
        /// Hiding each backing field from the debugger leaves only the public properties in watch
        /// windows, so what is inspected there is what the getters return; the attribute changes
        /// nothing at run time.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _itemId;
        /// <summary>
        /// String fields start null, and ordinal equality separates null from empty, so the first
        /// assignment of "" to any text property stores it and notifies.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _itemCode;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _itemName;
        /// <summary>
        /// Holds whatever the caller assigned, boxed if it is a value type, and the equality test
        /// in Item depends on that value's own Equals.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private object _item;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _index;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _koreaName;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _kWord;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _name;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _color;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _industry;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _country;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _cityPrefix;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _citySuffix;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _secondaryAddress;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _usCity;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _usCounty;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _canadianZip;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _usZip;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _sport;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _remark;
        /// <summary>
        /// Starts null, so a new row shows no FrDate or ToDate at all, unlike MyDate, which starts
        /// at DateTime.MinValue.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Nullable<global::System.DateTime> _frDate;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.DateTime _myDate;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Nullable<global::System.DateTime> _toDate;
        /// <summary>
        /// Starts at 0m, so an initial assignment of 0m to Total or Price raises nothing.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private decimal _total;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private decimal _price;
        /// <summary>
        /// Changes made inside the assigned object do not pass through the MyItem setter, so only
        /// replacing the whole value raises the MyItem notification.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private RxMES.Core.Model.MM.ItemMaster _myItem;
        /// <summary>
        /// Kept separate from _myItem; neither setter reads or writes the other field, so the two
        /// can hold values that do not match.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _myItemId;
    }
}
