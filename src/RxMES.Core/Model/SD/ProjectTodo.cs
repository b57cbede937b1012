/*
 * Maps a project task row of SD_ProjectTodo, with a title, tag text and a date range.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Elvavo.RxControls.Data.Entity;

namespace RxMES.Core.Model.SD
{
    /// <summary>
    /// 프로젝트 할 일 (SD_ProjectTodo): 기간 FrDate ~ ToDate.
    /// </summary>
    [Table("SD_ProjectTodo")]
    public class ProjectTodo : BaseEntity
    {
        [Key] public long ID { get => GetProperty<long>(nameof(ID)); set => SetProperty(nameof(ID), value); }
        public string Title { get => GetProperty<string>(nameof(Title)); set => SetProperty(nameof(Title), value); }
        public string Tags { get => GetProperty<string>(nameof(Tags)); set => SetProperty(nameof(Tags), value); }
        /// <summary>
        /// Plain DateTime values. DateTimeExtensions.ToUnixTimeMilliseconds takes any Kind other
        /// than Utc as local time, so the same midnight gives different numbers on servers in
        /// different time zones. Nothing here keeps FrDate from falling after ToDate.
        /// </summary>
        public DateTime FrDate { get => GetProperty<DateTime>(nameof(FrDate)); set => SetProperty(nameof(FrDate), value); }
        public DateTime ToDate { get => GetProperty<DateTime>(nameof(ToDate)); set => SetProperty(nameof(ToDate), value); }
    }
}
