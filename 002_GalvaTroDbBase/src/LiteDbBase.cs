/*
 * Gives the repositories one process-wide LiteDatabase, opened the first time it is needed with
 * the file named in LiteDbConfig. It also provides a paging helper that filters in LiteDB and then
 * sorts and slices the matches in memory with LINQ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LiteDB;
using GalvaTro.Models.Datas;

namespace GalvaTro.DbBase
{
    public class LiteDbBase<TInstance> : SingleInstance<TInstance> where TInstance : class
    {
        /// <summary>
        /// Static fields exist once per closed generic type and are copied from DbFile at
        /// initialization, so later changes to LiteDbConfig.DbFile do not reach them.
        /// </summary>
        protected static string DbName = LiteDbConfig.DbFile;

        /// <summary>
        /// The null check and assignment are locked, so two threads on first use share one database.
        /// </summary>
        protected LiteDatabase LiteData()
        {
            lock (LiteDbConfig.Lock)
                return LiteDbConfig.Db ??
                       (LiteDbConfig.Db = new LiteDatabase($"Filename={DbName}; Upgrade=true;"));
        }

        #region 扩展

        //返回总数和数据
        protected (int count, IEnumerable<T> list) QueryByPage<T, TKey>(
            string dbKey, Expression<Func<T, bool>> where,
            Func<T, TKey> orderSelector = null, bool isDescending = true, int page = 1, int limit = 10) where T : new()
        {
            return QueryByPage<T, TKey>(dbKey, where, orderSelector, isDescending, null, page, limit);
        }

        /// <param name="where">条件</param>
        /// <param name="orderSelector">排序的字段</param>
        /// <param name="isDescending">是否降序</param>
        /// <param name="thenOrder">排序后调用其他的函数，如ThenOrderBy等函数</param>
        /// <param name="page">页数</param>
        /// <param name="limit">每页限制多少个</param>
        /// <returns>WhereCount总数 Result结果</returns>
        protected (int count, IEnumerable<T> list) QueryByPage<T, TKey>(string dbKey,
            Expression<Func<T, bool>> where, Func<T, TKey> orderSelector = null, bool isDescending = true,
            Func<IOrderedEnumerable<T>, IOrderedEnumerable<T>> thenOrder = null, int page = 1, int limit = 10)
            where T : new()
        {
            var collection = LiteData().GetCollection<T>(dbKey, BsonAutoId.ObjectId);

            // Loads every match. The ordering and paging below run in LINQ over objects, not
            // inside the database.
            var linqWhere = collection.Find(where, 0, int.MaxValue);

            if (orderSelector != null)
            {
                if (thenOrder != null)
                {
                    linqWhere = thenOrder(isDescending
                        ? linqWhere.OrderByDescending(orderSelector)
                        : linqWhere.OrderBy(orderSelector));
                }
                else
                {
                    linqWhere =
                        isDescending ? linqWhere.OrderByDescending(orderSelector) : linqWhere.OrderBy(orderSelector);
                }
            }

            // For example, page 2 with limit 5 skips 5 and takes 5. The skip is computed before
            // any ordering runs.
            linqWhere = linqWhere.Skip((page - 1) * limit).Take(limit);

            // The count is a second database query with the same predicate. The page list stays
            // lazy until it is enumerated, for example by DataConverterList.
            return (collection.Count(where), linqWhere);
        }

        //数据装换
        protected (int, List<T>) DataConverterList<T>((int count, IEnumerable<T> list) page)
        {
            return (page.count, page.list.ToList());
        }
        #endregion
    }
}
