namespace Elvavo.RxControls.Data.Entity
{
    /// <summary>조회 조건의 비교 방식.</summary>
    public enum FilterTypes
    {
        Equal,
        Equals,
        FilterEqual,
        Contains,
        FilterLike,
        Great,
    }

    public enum DataBaseTypes
    {
        SQL,
        MySQL,
    }

    /// <summary>
    /// 그리드 열 필터 조건: Condition은 검색어 또는 "in" (이때 Tag는 열 이름 → 선택 값 집합).
    /// </summary>
    public class EntityFilterCondition
    {
        public string FieldName { get; set; }
        public string Condition { get; set; }
        public string Title { get; set; }
        public object Tag { get; set; }
    }
}
