/*
 * Builds SQL with backtick-quoted names for one entity type and runs it through a BaseDac. Filters
 * collect as tuples of column, type and value. SelectListAsync turns them into numbered parameters
 * joined with AND and can add a LIMIT. Inserts leave out an empty key and read LAST_INSERT_ID back
 * into it. Insert-or-update sends new or keyless entities to insert and also falls back to insert
 * when the UPDATE changes no row. Both write paths clear the entity's change flags after a
 * successful write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxEntityFramework.DbDac;

namespace Elvavo.RxEntityFramework
{
    /// <summary>
    /// 엔티티 T의 테이블([Table], 없으면 클래스 이름)에 대한 조회/저장. 열은 [NotMapped]가 아닌 공개 속성, 키는 [Key] 속성입니다.
    /// SetFilter/SetFilter2는 조건을 더한 새 저장소를 돌려주므로 공유 인스턴스(MesCoreDB)도 바뀌지 않습니다. 값은 모두 매개변수로 넘깁니다.
    /// </summary>
    public class EntityRepository<T> where T : BaseEntity, new()
    {
        private readonly List<(string Column, FilterTypes Type, object Value)> _filters = new();

        public BaseDac Dac { get; set; }

        private static string TableName
        {
            get
            {
                var table = typeof(T).GetCustomAttribute<TableAttribute>();
                // For example, [Table("item", Schema = "mes")] gives `mes`.`item`.
                return table == null ? $"`{typeof(T).Name}`"
                    : table.Schema == null ? $"`{table.Name}`" : $"`{table.Schema}`.`{table.Name}`";
            }
        }

        /// <summary>
        /// Evaluated with reflection on every access. The INSERT column list and its VALUES list
        /// are both built from one materialized list, so they stay in the same order.
        /// </summary>
        private static IEnumerable<PropertyInfo> Columns => typeof(T).GetProperties()
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<NotMappedAttribute>() == null);

        /// <summary>
        /// First throws InvalidOperationException when no column has [Key], so every write method
        /// needs an entity type with a key.
        /// </summary>
        private static PropertyInfo KeyProperty => Columns.First(p => p.GetCustomAttribute<KeyAttribute>() != null);

        private static bool IsEmptyKey(PropertyInfo key, T entity)
        {
            var value = key.GetValue(entity);
            // A key equal to its type's default, such as 0 for long or Guid.Empty for Guid, counts
            // as empty, as does null.
            return value == null || (key.PropertyType.IsValueType && value.Equals(Activator.CreateInstance(key.PropertyType)));
        }

        public EntityRepository<T> SetFilter(Expression<Func<T, object>> field, FilterTypes type, object value)
        {
            // A value-type member is boxed to object, so its body arrives wrapped in a Convert
            // node, and unwrapping it exposes the member access. A body that is not a member
            // access makes the cast below throw.
            var body = field.Body is UnaryExpression u ? u.Operand : field.Body;
            var repository = new EntityRepository<T> { Dac = Dac };
            // Dac is carried over together with the copied filters.
            repository._filters.AddRange(_filters);
            repository._filters.Add((((MemberExpression)body).Member.Name, type, value));
            return repository;
        }

        public EntityRepository<T> SetFilter2(Expression<Func<T, object>> field, FilterTypes type, object value, BaseDac dac)
        {
            var repository = SetFilter(field, type, value);
            repository.Dac = dac;
            return repository;
        }

        /// <summary>조건에 맞는 행 목록. top이 0보다 크면 그 수만큼.</summary>
        public Task<List<T>> SelectListAsync(BaseDac dac = null, int top = 0)
        {
            var parameters = new Dictionary<string, object>();
            var where = _filters.Select((f, i) =>
            {
                // Parameters are numbered by filter position, so two filters give @p0 and @p1.
                string name = "@p" + i;
                bool like = f.Type == FilterTypes.Contains || f.Type == FilterTypes.FilterLike;
                // Contains and FilterLike wrap the value in %, so "ab" is searched as "%ab%". A %
                // or _ inside the value still acts as a LIKE wildcard.
                parameters[name] = like ? $"%{f.Value}%" : f.Value;
                // Only Great maps to >. Every other type, including Equal, Equals and FilterEqual,
                // compares with =.
                string op = like ? "LIKE" : f.Type == FilterTypes.Great ? ">" : "=";
                return $"`{f.Column}` {op} {name}";
            }).ToList();
            // For example, a class Item without [Table], with one Equal filter on Code and top 1,
            // gives SELECT * FROM `Item` WHERE `Code` = @p0 LIMIT 1.
            string sql = $"SELECT * FROM {TableName}"
                + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "")
                + (top > 0 ? $" LIMIT {top}" : "");
            // A dac passed as an argument takes precedence over the repository's own Dac.
            return (dac ?? Dac).ExecuteModels<T>(sql, parameters);
        }

        public async Task<T> FirstOrDefaultAsync(BaseDac dac = null)
        {
            // LIMIT 1 fetches at most one row, and the result is null when no row matches.
            return (await SelectListAsync(dac, 1)).FirstOrDefault();
        }

        /// <summary>행을 넣습니다. 키가 비어 있으면(0) DB가 준 키를 엔티티에 씁니다.</summary>
        public async Task<T> OnlyEntityInsert(T entity, BaseDac dac)
        {
            var key = KeyProperty;
            // When the key is empty, the key column is left out of the INSERT so that the database
            // assigns the key.
            bool autoKey = IsEmptyKey(key, entity);
            var columns = Columns.Where(p => !(autoKey && p == key)).ToList();
            var parameters = columns.ToDictionary(p => "@" + p.Name, p => p.GetValue(entity));
            string sql = $"INSERT INTO {TableName} ({string.Join(", ", columns.Select(p => $"`{p.Name}`"))}) "
                + $"VALUES ({string.Join(", ", columns.Select(p => "@" + p.Name))})";
            if (autoKey)
            {
                // Both statements go in one command so that LAST_INSERT_ID runs on the connection
                // that performed the INSERT. A separate call would open a new connection.
                var id = await dac.ExecuteScalarAsync(sql + "; SELECT LAST_INSERT_ID();", parameters);
                // The returned id is converted to the key property's own type before it is
                // written.
                key.SetValue(entity, Convert.ChangeType(id, key.PropertyType));
            }
            else
            {
                await dac.ExecuteNonQueryAsync(sql, parameters);
            }
            // The flags are cleared only after the write has succeeded; an exception leaves them
            // unchanged.
            entity.__IsNew = false;
            entity.__IsUpdate = false;
            return entity;
        }

        /// <summary>새 행(__IsNew 또는 키 없음)은 넣고, 나머지는 키로 고칩니다 (고칠 행이 없으면 넣음).</summary>
        public async Task<T> OnlyEntityInsertOrUpdate(T entity, BaseDac dac)
        {
            var key = KeyProperty;
            // __IsNew wins even when a key is set, so such an entity is inserted with the key it
            // already has.
            if (entity.__IsNew || IsEmptyKey(key, entity))
            {
                return await OnlyEntityInsert(entity, dac);
            }
            var columns = Columns.Where(p => p != key).ToList();
            // The parameters include the key, which the WHERE clause needs, while SET lists only
            // the non-key columns.
            var parameters = Columns.ToDictionary(p => "@" + p.Name, p => p.GetValue(entity));
            string sql = $"UPDATE {TableName} SET {string.Join(", ", columns.Select(p => $"`{p.Name}` = @{p.Name}"))} WHERE `{key.Name}` = @{key.Name}";
            // Zero affected rows is taken to mean that no row has this key, so the entity is
            // inserted with its key.
            if (await dac.ExecuteNonQueryAsync(sql, parameters) == 0)
            {
                return await OnlyEntityInsert(entity, dac);
            }
            entity.__IsUpdate = false;
            return entity;
        }

        /// <summary>키로 행을 지웁니다.</summary>
        public async Task OnlyEntityDelete(T entity, BaseDac dac)
        {
            var key = KeyProperty;
            // Only the key parameter is sent. When no row has that key, nothing is deleted, and
            // the entity's flags are left as they were.
            await dac.ExecuteNonQueryAsync($"DELETE FROM {TableName} WHERE `{key.Name}` = @{key.Name}",
                new Dictionary<string, object> { ["@" + key.Name] = key.GetValue(entity) });
        }
    }
}
