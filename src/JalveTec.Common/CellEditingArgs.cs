using RxMES.Core.Model.System;

namespace JalveTec.Common
{
    /// <summary>
    /// 셀 편집 시작 이벤트 인자: 처리기가 EditMode를 false로 바꾸면 편집하지 않습니다.
    /// </summary>
    public class CellEditingArgs
    {
        public EntityFieldDetail Column { get; set; }
        public object RowItme { get; set; }
        public bool EditMode { get; set; }
    }
}
