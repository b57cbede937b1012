/*
 * Runs SQL through a connection created by the subclass, opening a new connection and disposing it
 * on every call. Parameters come from a name-to-value dictionary, with ToDbValue mapping null to
 * DBNull and non-scalar values to JSON text. ExecuteModels matches result column names to writable
 * public properties of T, ignoring case, and converts each non-null cell with ToPropertyValue,
 * which turns JSON text back into objects and numbers into enums. It clears __IsUpdate on
 * BaseEntity rows, because setting properties while loading may mark them as updated. MySqlDac
 * opens MySqlConnector connections, while SqlDac throws when any call tries to connect.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Elvavo.RxControls.Data.Entity;

namespace Elvavo.RxEntityFramework.DbDac
{
    /// <summary>
    /// 데이터 접근 객체: CommandText(또는 SQL과 매개변수)를 실행하고, 결과 열을 같은 이름의 속성에 담은 모델 목록을 돌려줍니다.
    /// 호출마다 연결을 새로 열고 닫습니다.
    /// </summary>
    public abstract class BaseDac
    {
        public string ConnectionString { get; set; }

        public string CommandText { get; set; }

        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// Runs the current CommandText with no parameters.
        /// </summary>
        public Task<List<T>> ExecuteModels<T>() where T : new() => ExecuteModels<T>(CommandText, null);

        public async Task<List<T>> ExecuteModels<T>(string sql, IDictionary<string, object> parameters) where T : new()
        {
            var list = new List<T>();
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = CreateCommand(conn, sql, parameters);
            await using var reader = await cmd.ExecuteReaderAsync();
            // Properties are looked up once per column before any row is read, so each row only
            // needs array lookups.
            var props = new PropertyInfo[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // A column named itemcode fills a property named ItemCode. If two properties
                // differ only in case, GetProperty throws AmbiguousMatchException.
                var prop = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                props[i] = prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0 ? prop : null;
            }
            while (await reader.ReadAsync())
            {
                var item = new T();
                for (int i = 0; i < props.Length; i++)
                {
                    // Columns with no matching property and NULL cells are skipped, leaving the
                    // value that new T() gave the property.
                    if (props[i] == null || reader.IsDBNull(i)) continue;
                    props[i].SetValue(item, ToPropertyValue(reader.GetValue(i), props[i].PropertyType));
                }
                // 읽어 온 행은 변경된 것이 아닙니다.
                if (item is BaseEntity entity) entity.__IsUpdate = false;
                list.Add(item);
            }
            return list;
        }

        public async Task<int> ExecuteNonQueryAsync(string sql, IDictionary<string, object> parameters)
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = CreateCommand(conn, sql, parameters);
            return await cmd.ExecuteNonQueryAsync();
        }

        public async Task<object> ExecuteScalarAsync(string sql, IDictionary<string, object> parameters)
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = CreateCommand(conn, sql, parameters);
            var value = await cmd.ExecuteScalarAsync();
            // A NULL cell becomes null. ADO.NET also returns null when there are no rows, so both
            // cases give null.
            return value is DBNull ? null : value;
        }

        private static DbCommand CreateCommand(DbConnection conn, string sql, IDictionary<string, object> parameters)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // A null parameter dictionary is treated as empty.
            foreach (var p in parameters ?? new Dictionary<string, object>())
            {
                var param = cmd.CreateParameter();
                param.ParameterName = p.Key;
                param.Value = ToDbValue(p.Value);
                cmd.Parameters.Add(param);
            }
            return cmd;
        }

        /// <summary>DB에 쓸 값: null은 DBNull, 컬렉션/객체는 JSON 문자열.</summary>
        public static object ToDbValue(object value)
        {
            if (value == null) return DBNull.Value;
            // IConvertible covers numbers, bool, char, DateTime, decimal and enums, so these pass
            // through unchanged. Anything else is serialized, so a List<string> holding "a" and
            // "b" is stored as the text ["a","b"].
            if (value is string || value is IConvertible || value is DateTimeOffset || value is Guid || value is byte[] || value is TimeSpan) return value;
            return JsonSerializer.Serialize(value);
        }

        /// <summary>DB에서 읽은 값을 속성 형으로 (JSON 문자열은 컬렉션/객체로).</summary>
        private static object ToPropertyValue(object value, Type type)
        {
            if (type.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // String cells are read as JSON only when the target is a class or interface that does
            // not implement IConvertible. Deserializing uses the declared property type, so the
            // JSON must match that type's shape.
            if (value is string s && target != typeof(string) && !typeof(IConvertible).IsAssignableFrom(target) && (target.IsClass || target.IsInterface))
                return string.IsNullOrWhiteSpace(s) ? null : JsonSerializer.Deserialize(s, type);
            if (target.IsEnum) return Enum.ToObject(target, value);
            // Unlike Converter in StringExtensions, which uses the current culture, this
            // conversion uses the invariant culture.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    public class MySqlDac : BaseDac
    {
        protected override DbConnection CreateConnection() => new MySqlConnector.MySqlConnection(ConnectionString);
    }

    /// <summary>
    /// SQL Server용 DAC: 이 빌드에는 SQL Server 드라이버가 없어서 실행하면 NotSupportedException을 던집니다 (DataBaseTypes.MySQL을 쓰십시오).
    /// </summary>
    public class SqlDac : BaseDac
    {
        protected override DbConnection CreateConnection() =>
            throw new NotSupportedException("SQL Server access is not available in this build; set AppCommon.DataBaseType to DataBaseTypes.MySQL.");
    }
}
