/*
 * Event-argument and data classes shared by list, grid, combo, autocomplete and tree components,
 * plus one helper with logic. The classes only carry values between a component and its handlers.
 * HangulHelper turns each precomposed Hangul syllable into its initial consonant, so text can be
 * compared by initials alone. Its results are memoized in a static cache that every thread shares.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using RxMES.Core.Model.System;

#nullable enable

namespace JalveTec.RxComponents.C2024._01
{
    public class BoundingClientRect
    {
        public double Top { get; set; }
        public double Height { get; set; }
        public double Left { get; set; }
        public double Bottom { get; set; }


    }

    #region Drag and Drop
    public class RowDragedEvent
    {
        public object? RowData { get; set; }
        public int OldIndex { get; set; } = 0;
        public int NewIndex { get; set; } = 0;
    }
    #endregion

    #region RxComboBox
    public class RxComboBoxEvent
    {
        public string? Event { get; set; }
        public object? Item { get; set; }
        public object? Value { get; set; }
        public string? Display { get; set; }
    }
    #endregion


    #region RxAutocomplete
    public class RxAutocompletedEvent
    {
        public string? Event { get; set; }
        public object? Item { get; set; }
        public IEnumerable<object>? SelectedItems { get; set; }
        public string? Values { get; set; }
        public string? Display { get; set; }
    }
    #endregion

    #region RwOptionList    
    public class RwListOptionItem
    {
        public bool IsSelected { get; set; }
        public object? Item { get; set; }
        public bool IsAllSelect { get; set; } = false;
    }

    public class RwOptionListEvent
    {
        public string? Event { get; set; }
        public object? Item { get; set; }
    }

    #endregion

    // Cell Click Event Args    
    public class CellClickEventArgs : EventArgs
    {
        public EntityFieldDetail? Column { get; set; }
        public bool IsDblClick { get; set; }
        public object? Item { get; set; }
    }

    /// <summary>
    /// 데이타그리드 셀 랜더링 타이밍 이벤트 아규먼트
    /// </summary>
    public class RwDataGridCellRenderEventArgs : EventArgs
    {
        public EntityFieldDetail? Column { get; set; }
        public object? Item { get; set; }
        public bool IsReadOnly { get; set; } = false;
        public string? CellStyle { get; set; }
        public string? CellClass { get; set; }
    }


    public class RwGridDataBindOptions
    {
        public string? FilterString { get; set; }

    }


    public class RwCommonItemOption
    {
        public string? Value { get; set; }
        public string? Label { get; set; }
        public bool IsDisable { get; set; }

    }
    public class RwDataGridRowRenderingState
    {
        public string? RowClass { get; set; }
        public string? RowStyle { get; set; }
        public object? RowItem { get; set; }
    }

    public class RxTreeItemData
    {
        /// <summary>
        /// The null! initializers leave Id, Name, Code and Unit null on a fresh instance despite
        /// their non-nullable type, so they must be assigned before they are read.
        /// </summary>
        public string Id { get; set; } = null!;
        public string Name { get; set; } = null!;
        public string Code { get; set; } = null!;
        public string Unit { get; set; } = null!;
        public string? Attr01 { get; set; }
        public string? Attr02 { get; set; }
        public bool IsSelected { get; set; }
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Parent and Children are independent properties; nothing in this class keeps one in step
        /// with the other.
        /// </summary>
        public RxTreeItemData? Parent { get; set; }

        public object? Item { get; set; }

        public List<RxTreeItemData> Children { get; set; } = new();
        public string Icon { get; set; } = string.Empty;
        public int Count { get; set; }

        public int Level { get; set; }
        public int Version { get; set; }
        public decimal DeAttr01 { get; set; }
        public decimal DeAttr02 { get; set; }

    }
    public class RxTreeItemEvent
    {
        public RxTreeItemData? Source { get; set; }
        public RxTreeItemData? Target { get; set; }

    }
    #region Hangul Extract for Auto Completed

    public static class HangulHelper
    {
        // 유니코드 한글 범위
        private const int HangulBase = 44032;  // '가'의 유니코드 값
        // 유니코드 한글 범위
        private const int HangulEnd = 55203;

        // 초성 리스트
        private static readonly char[] Initials = new char[]
        {
            'ㄱ', 'ㄲ', 'ㄴ', 'ㄷ', 'ㄸ', 'ㄹ', 'ㅁ', 'ㅂ', 'ㅃ', 'ㅅ', 'ㅆ', 'ㅇ', 'ㅈ', 'ㅉ', 'ㅊ', 'ㅋ', 'ㅌ', 'ㅍ', 'ㅎ'
        };

        /// <summary>
        /// Shared by every user's thread, so a ConcurrentDictionary; no size limit, every distinct
        /// input stays cached.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> Cache = new();

        /// <summary>
        /// Maps each syllable to its initial consonant and copies every other char unchanged, e.g.
        /// "한국 A1" becomes "ㅎㄱ A1": '한' is 54620, (54620 − 44032) / 588 = 18 → 'ㅎ'; '국' is 44397,
        /// 365 / 588 = 0 → 'ㄱ'. Null or empty input returns an empty string without touching the
        /// cache.
        /// </summary>
        public static string ExtractInitials(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            if (Cache.TryGetValue(input, out var cachedResult)) return cachedResult;

            var initials = new System.Text.StringBuilder(input.Length); // 초기화 용량 지정
            foreach (var c in input)
            {
                // Only precomposed syllables from '가' to '힣' are decomposed; standalone jamo such
                // as 'ㄱ' lie below this range and pass through, so input already written as
                // initials maps to itself.
                if (c >= HangulBase && c <= HangulEnd)
                {
                    // Each initial consonant owns 21 vowels × 28 finals = 588 consecutive code
                    // points, so integer division by 588 gives the index 0–18 into Initials.
                    int initialOffset = (c - HangulBase) / 588;
                    initials.Append(Initials[initialOffset]);
                }
                else
                {
                    initials.Append(c);
                }
            }

            var result = initials.ToString();
            // Indexer assignment instead of TryAdd: if two threads compute the same input at once,
            // both write the same value, so the later write changes nothing.
            Cache[input] = result;
            return result;
        }
    }


    #endregion
}
