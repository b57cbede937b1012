using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Elvavo.RxControls.Data.Entity
{
    /// <summary>
    /// 엔티티 속성 도우미: 점(.)으로 이은 경로의 속성 읽기/쓰기(형 변환 포함), 값 비교, 조건 필터.
    /// </summary>
    public static class EntityHelper
    {
        /// <summary>경로("Item.ItemCode")의 값. 중간 값이 null이거나 속성이 없으면 null.</summary>
        public static object GetPropValue(this object obj, string path)
        {
            if (obj == null || string.IsNullOrEmpty(path)) return null;
            object current = obj;
            foreach (var name in path.Split('.'))
            {
                if (current == null) return null;
                if (current is IDictionary<string, object> dic)
                {
                    current = dic.TryGetValue(name, out var v) ? v : null;
                    continue;
                }
                var prop = current.GetType().GetProperty(name);
                if (prop == null) return null;
                current = prop.GetValue(current);
            }
            return current;
        }

        /// <summary>경로의 마지막 속성에 값을 씁니다. 값은 속성의 형으로 바꿔서 씁니다(바꿀 수 없으면 쓰지 않음).</summary>
        public static void SetPropValue(this object obj, string path, object value)
        {
            if (obj == null || string.IsNullOrEmpty(path)) return;
            int last = path.LastIndexOf('.');
            object target = last < 0 ? obj : GetPropValue(obj, path.Substring(0, last));
            string name = path.Substring(last + 1);
            if (target is IDictionary<string, object> dic)
            {
                dic[name] = value;
                return;
            }
            var prop = target?.GetType().GetProperty(name);
            if (prop == null || !prop.CanWrite) return;
            if (value != null && !prop.PropertyType.IsInstanceOfType(value))
            {
                value = value.Converter(prop.PropertyType);
                if (value == null) return;
            }
            prop.SetValue(target, value);
        }

        /// <summary>경로의 마지막 속성 정보. obj가 Type이면 그 형에서 찾습니다.</summary>
        public static PropertyInfo GetProp(this object obj, string path)
        {
            if (obj == null || string.IsNullOrEmpty(path)) return null;
            Type type = obj as Type ?? obj.GetType();
            PropertyInfo prop = null;
            foreach (var name in path.Split('.'))
            {
                if (type == null) return null;
                prop = type.GetProperty(name);
                if (prop == null) return null;
                type = prop.PropertyType;
            }
            return prop;
        }

        /// <summary>각 조건(FieldName 값에 Condition 글자가 들어 있음, 대소문자 무시)을 모두 만족하는 항목.</summary>
        public static IEnumerable<dynamic> Filter(IEnumerable<dynamic> items, List<EntityFilterCondition> conditions)
        {
            return items.Where(item => conditions.All(c =>
                (GetPropValue((object)item, c.FieldName)?.ToString() ?? "").Contains(c.Condition ?? "", StringComparison.OrdinalIgnoreCase)));
        }

        public static bool AreCollectionsEqual<T>(IEnumerable<T> a, IEnumerable<T> b)
        {
            if (a == null || b == null) return a == null && b == null;
            var la = a.ToList();
            var lb = b.ToList();
            return la.Count == lb.Count && la.Zip(lb).All(x => AreValuesEqual(x.First, x.Second));
        }

        /// <summary>값 비교: 같은 값, 같은 요소의 컬렉션, 또는 공개 속성 값이 모두 같은 같은 형의 객체면 true.</summary>
        public static bool AreValuesEqual(this object a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            if (a.Equals(b)) return true;
            if (a is string || b is string) return false;
            if (a is IEnumerable ea && b is IEnumerable eb) return AreCollectionsEqual(ea.Cast<object>(), eb.Cast<object>());
            var type = a.GetType();
            if (type != b.GetType() || type.IsPrimitive || type.IsValueType) return false;
            return type.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .All(p => ValueEquals(p.GetValue(a), p.GetValue(b)));
        }

        /// <summary>값 비교: Equals 또는 문자열 표현이 같으면 true (예: 1 과 1L, 1 과 "1").</summary>
        public static bool ValueEquals(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            return a.Equals(b) || Convert.ToString(a, CultureInfo.InvariantCulture) == Convert.ToString(b, CultureInfo.InvariantCulture);
        }

        /// <summary>공개 속성을 복사한 새 객체.</summary>
        public static T Copy<T>(this T obj) where T : class, new()
        {
            if (obj == null) return null;
            var copy = new T();
            foreach (var p in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
                p.SetValue(copy, p.GetValue(obj));
            return copy;
        }
    }
}
