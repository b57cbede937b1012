/*
 * Maps an attachment row of BS_FileUploadManager, which ties one stored file to a screen (PageNo)
 * and to a record on that screen (TargetID). Every property passes through BaseEntity's
 * GetProperty/SetProperty with nameof as the key, so renaming a property also changes the key
 * string it uses. Several of its fields share names and types with RsFileInfo, the shape that
 * AppCommon.FileDownloadRegistry holds for downloads.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.BS
{
    /// <summary>
    /// 업로드 파일 (BS_FileUploadManager): PageNo/TargetID 화면 대상의 첨부 파일.
    /// </summary>
    [Table("BS_FileUploadManager")]
    public class FileUploadManager : BaseEntity
    {
        /// <summary>
        /// A long key matching RsFileInfo.FumID, so ids move between the two without narrowing.
        /// </summary>
        [Key] public long FumID { get => GetProperty<long>(nameof(FumID)); set => SetProperty(nameof(FumID), value); }
        public string PageNo { get => GetProperty<string>(nameof(PageNo)); set => SetProperty(nameof(PageNo), value); }
        /// <summary>
        /// Paired with PageNo to select the attachments of one record. As a long, it can hold the
        /// long keys of ProjectMaster or ProjectTodo as well as int keys.
        /// </summary>
        public long TargetID { get => GetProperty<long>(nameof(TargetID)); set => SetProperty(nameof(TargetID), value); }
        public string Name { get => GetProperty<string>(nameof(Name)); set => SetProperty(nameof(Name), value); }
        public long Size { get => GetProperty<long>(nameof(Size)); set => SetProperty(nameof(Size), value); }
        /// <summary>
        /// Kept apart from Name. RsFileInfo also keeps both, and its FileIcon looks only at Name.
        /// </summary>
        public string ServerFileName { get => GetProperty<string>(nameof(ServerFileName)); set => SetProperty(nameof(ServerFileName), value); }
        public string ContentType { get => GetProperty<string>(nameof(ContentType)); set => SetProperty(nameof(ContentType), value); }
        public bool IsCompleted { get => GetProperty<bool>(nameof(IsCompleted)); set => SetProperty(nameof(IsCompleted), value); }
        public string FumAttr01 { get => GetProperty<string>(nameof(FumAttr01)); set => SetProperty(nameof(FumAttr01), value); }
        public string FumAttr02 { get => GetProperty<string>(nameof(FumAttr02)); set => SetProperty(nameof(FumAttr02), value); }
        public string FumAttr03 { get => GetProperty<string>(nameof(FumAttr03)); set => SetProperty(nameof(FumAttr03), value); }
        public string Remark { get => GetProperty<string>(nameof(Remark)); set => SetProperty(nameof(Remark), value); }
        public DateTime CreateDate { get => GetProperty<DateTime>(nameof(CreateDate)); set => SetProperty(nameof(CreateDate), value); }
        public DateTime UpdateDate { get => GetProperty<DateTime>(nameof(UpdateDate)); set => SetProperty(nameof(UpdateDate), value); }
        /// <summary>
        /// IsRemove and IsUse are independent flags. GroupCodeItem has the same pair, and
        /// AppCommon.GetCodeItems requires both to match its arguments, so either flag alone can
        /// hide a row there.
        /// </summary>
        public bool IsRemove { get => GetProperty<bool>(nameof(IsRemove)); set => SetProperty(nameof(IsRemove), value); }
        public bool IsUse { get => GetProperty<bool>(nameof(IsUse)); set => SetProperty(nameof(IsUse), value); }
    }
}
