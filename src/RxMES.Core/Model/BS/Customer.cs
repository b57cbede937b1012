/*
 * Maps a customer row of BS_Customer to an int key plus a code and a name. Each property is read
 * and written through BaseEntity's GetProperty/SetProperty, keyed by its own name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.BS
{
    /// <summary>
    /// 거래처 (BS_Customer).
    /// </summary>
    [Table("BS_Customer")]
    public class Customer : BaseEntity
    {
        [Key] public int CustID { get => GetProperty<int>(nameof(CustID)); set => SetProperty(nameof(CustID), value); }
        public string CustCode { get => GetProperty<string>(nameof(CustCode)); set => SetProperty(nameof(CustCode), value); }
        public string CustCodeName { get => GetProperty<string>(nameof(CustCodeName)); set => SetProperty(nameof(CustCodeName), value); }
    }
}
