/*
 * Describes one uploaded file for display and download. It holds the stored and original names, a
 * content type and a size, and derives two display values: a readable size and an icon class
 * chosen from the extension of Name.
 */
using System;
using System.IO;

namespace JalveTec.Common.AppCommon
{
    /// <summary>
    /// 업로드 파일 정보: 원래 이름(Name), 서버에 저장한 이름(ServerFileName), 형식, 크기, 상태.
    /// </summary>
    public class RsFileInfo
    {
        /// <summary>
        /// Same name and long type as the FileUploadManager key, so a row id carries over without
        /// conversion.
        /// </summary>
        public long FumID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Only Name feeds FileIcon. A server name with a different extension does not change the
        /// icon.
        /// </summary>
        public string ServerFileName { get; set; }
        public string ServerFilePath { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// DisplaySize divides this by 1024 and formats with "0.#". For example, 12600 becomes 12.3
        /// and shows "12.3 KB", 512 shows "512 B", and values from 1048576 up show in MB.
        /// </summary>
        public long Size { get; set; }
        public DateTime UploadedDate { get; set; }
        public bool IsNewUpload { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsRemove { get; set; }

        /// <summary>보기 좋은 크기 (예: "512 B", "12.3 KB", "4.5 MB").</summary>
        public string DisplaySize => Size < 1024 ? $"{Size} B" : Size < 1024 * 1024 ? $"{Size / 1024.0:0.#} KB" : $"{Size / 1024.0 / 1024.0:0.#} MB";

        /// <summary>확장자에 맞는 Font Awesome 아이콘 클래스.</summary>
        public string FileIcon => Path.GetExtension(Name ?? "").ToLowerInvariant() switch
        {
            ".pdf" => "fa-solid fa-file-pdf",
            ".xls" or ".xlsx" or ".csv" => "fa-solid fa-file-excel",
            ".doc" or ".docx" => "fa-solid fa-file-word",
            ".ppt" or ".pptx" => "fa-solid fa-file-powerpoint",
            ".zip" or ".7z" => "fa-solid fa-file-zipper",
            ".png" or ".jpg" or ".jpeg" or ".gif" or ".bmp" => "fa-solid fa-file-image",
            ".txt" => "fa-solid fa-file-lines",
            _ => "fa-solid fa-file",
        };
    }
}
