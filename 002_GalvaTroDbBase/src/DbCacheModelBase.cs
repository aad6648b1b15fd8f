/*
 * Puts an in-memory ConcurrentDictionary keyed by record Id in front of the LiteDB repository in
 * DbModelBase, and fills it from the database when the constructor runs. Writes go to the database
 * through the base methods and are then mirrored into the cache. Deletes remove from the cache
 * first. Existence checks, predicate lookups, counts and paging read only the cache, so records
 * written to the collection by other code paths are not seen by them. FindOne by id alone falls
 * back to the database on a miss.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LiteDB;
using GalvaTro.Models.Base;

namespace GalvaTro.DbBase
{
    public abstract class DbCacheModelBase<TInstance, TModel> : DbModelBase<TInstance, TModel>
        where TInstance : class
        where TModel : BaseDb, new()
    {
        /// <summary>
        /// Keyed by Id. It is created once in InitMemory, and every later method assumes it is not
        /// null.
        /// </summary>
        private ConcurrentDictionary<string, TModel> _cache; //缓存
        /// <summary>
        /// Only the keyed constructor sets this; with the parameterless constructor it stays null
        /// and serves only as the log prefix.
        /// </summary>
        private readonly string _key; //集合键

        /// <summary>
        /// The base constructor has already fixed the collection name and called SetEnsure before
        /// this body loads the cache.
        /// </summary>
        protected DbCacheModelBase()
        {
            InitMemory();
        }

        /// <summary>
        /// Set before InitMemory so the load message names the collection.
        /// </summary>
        protected DbCacheModelBase(string key) : base(key)
        {
            _key = key; //集合键

            InitMemory();
        }

        //初始化内存数据
        private void InitMemory()
        {
            System.Console.Write(_key + " 载入内存...");

            // This is a virtual call from a constructor, so an override runs before the derived
            // class's own constructor body and cannot rely on fields that body sets.
            var memoryData = LoadDbDataToMemory();

            // Building a ConcurrentDictionary from pairs throws on duplicate keys, so an override
            // of LoadDbDataToMemory must return each Id once.
            _cache = new ConcurrentDictionary<string, TModel>(memoryData);

            System.Console.Write("完成，载入" + memoryData.Count);
            System.Console.WriteLine();
        }

        //可在派生类中重写来载入数据
        public virtual List<KeyValuePair<string, TModel>> LoadDbDataToMemory()
        {
            // Calls base.FindAll so that the database is read; this class's override would read
            // the cache, which is still null at this point.
            return base.FindAll().Select(x => new KeyValuePair<string, TModel>(x.Id, x)).ToList();
        }

        //以下是对基类方法的控制

        #region 基类方法控制

        public override bool Exists(Expression<System.Func<TModel, bool>> where)
        {
            // The predicate is compiled on every call and checked against each cached value until
            // one matches.
            return _cache.Values.FirstOrDefault(where.Compile()) != null;
        }

        #region 存

        public override bool Add(TModel data)
        {
            // The database is written first, so an insert it refuses leaves the cache untouched.
            var result = base.Add(data);

            // The indexer overwrites any cached entry with the same Id.
            _cache[data.Id] = data; //同步缓存

            return result;
        }

        public override bool AddOrUpdate(TModel data)
        {
            var result = base.AddOrUpdate(data);

            // Only cached when the base reports success. For an existing Id, the result is the
            // database Update result.
            if (result) _cache[data.Id] = data; //同步缓存

            return result;
        }

        public override void Adds(List<TModel> data)
        {
            base.Adds(data);

            // An empty list makes the base return early, and this loop then does nothing.
            foreach (var model in data)
            {
                _cache[model.Id] = model; //同步缓存
            }
        }

        #endregion

        #region 删

        public override bool Del(string id)
        {
            // The cache entry is removed even when the database delete then returns false.
            _cache.TryRemove(id, out _); //在缓存中删除

            return base.Del(id);
        }

        public override bool Del(TModel data)
        {
            _cache.TryRemove(data.Id, out _); //在缓存中删除

            return base.Del(data);
        }

        public override int Del(Expression<System.Func<TModel, bool>> where)
        {
            //先删除内存数据
            foreach (var id in _cache.Values.Where(where.Compile()).Select(x => x.Id).ToArray())
            {
                _cache.TryRemove(id, out _); //在缓存中移除
            }

            return base.Del(where);
        }

        public override void DelAll()
        {
            // Cleared before the collection is dropped and recreated, so the cache is empty
            // whether or not the drop succeeds.
            _cache.Clear();

            base.DelAll();
        }

        #endregion

        #region 改

        public override bool Update(TModel data)
        {
            // A false result, such as for an Id not in the collection, leaves the cache as it was.
            var result = base.Update(data);

            if (result) _cache[data.Id] = data; //同步缓存

            return result;
        }

        #endregion

        #region 查

        public override TModel FindOne(string id)
        {
            // A record found in the database on a miss is returned but not added to the cache.
            if (_cache.TryGetValue(id, out var model))
                return model; //查询优先内存

            return base.FindOne(id);
        }

        /// <summary>
        /// Unlike the id overload, a miss here never falls back to the database.
        /// </summary>
        public override TModel FindOne(Expression<System.Func<TModel, bool>> where)
        {
            //查询优先内存
            return _cache.Values.FirstOrDefault(where.Compile());
        }

        public override IEnumerable<TModel> FindAll(Expression<System.Func<TModel, bool>> where)
        {
            //查询优先内存
            return _cache.Values.Where(where.Compile());
        }

        /// <summary>
        /// ConcurrentDictionary.Values is a snapshot taken when this is called, so later writes do
        /// not show up in the returned sequence.
        /// </summary>
        public override IEnumerable<TModel> FindAll()
        {
            //查询优先内存
            return _cache.Values;
        }

        public override int Count(Expression<System.Func<TModel, bool>> where)
        {
            //优先内存
            return _cache.Values.Count(where.Compile());
        }

        public override int Count()
        {
            //优先内存
            return _cache.Count;
        }

        #endregion

        #endregion

        #region 扩展方法控制

        public override (int count, List<TModel> list) FindAllByPage<TKey>(Expression<System.Func<TModel, bool>> where,
            System.Func<TModel, TKey> orderSelector = null, bool isDescending = true, int page = 1, int limit = 10)
        {
            return FindAllByPage(where, orderSelector, isDescending, null, page, limit);
        }

        /// <summary>
        /// Passes no ordering, so the pages follow the dictionary's enumeration order.
        /// </summary>
        public override (int count, List<TModel> list) FindAllByPage(Expression<System.Func<TModel, bool>> where,
            int page = 1, int limit = 10)
        {
            return FindAllByPage<int>(where, null, false, null, page, limit);
        }

        public override (int count, List<TModel> list) FindAllByPage<TKey>(Expression<System.Func<TModel, bool>> where,
            System.Func<TModel, TKey> orderSelector = null, bool isDescending = true,
            System.Func<IOrderedEnumerable<TModel>, IOrderedEnumerable<TModel>> thenOrder = null, int page = 1,
            int limit = 10)
        {
            // The sequence is lazy. Filtering, ordering and paging all run when ToList is called
            // at the end.
            var linqWhere = _cache.Values.Where(where.Compile());

            if (orderSelector != null)
            {
                if (thenOrder != null)
                {
                    // thenOrder receives the primary ordering and must return an ordered sequence,
                    // for example x => x.ThenBy(y => y.Id).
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

            // For example, page 3 with limit 10 skips (3-1)*10 = 20 matches and takes the next 10.
            linqWhere = linqWhere.Skip((page - 1) * limit).Take(limit);

            // The count covers every match through this class's cache-based Count, not just the
            // page, and it compiles the predicate again.
            return (Count(where), linqWhere.ToList());
        }

        #endregion
    }
}
