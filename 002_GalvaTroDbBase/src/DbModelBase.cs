/*
 * A generic repository over one LiteDB collection, named by the constructor key or else by the
 * TInstance type name. Every method fetches the collection again from the shared database through
 * GetCollection. Each constructor passes the collection to the abstract SetEnsure so a derived
 * class can prepare it, and DelAll does the same after dropping the collection. Most methods map
 * one-to-one onto LiteDB insert, update, delete, find and count calls. Paging goes through
 * QueryByPage in LiteDbBase, which filters in LiteDB and then orders and slices in memory.
 */
using System.Collections.Generic;
using System.Linq;
using GalvaTro.Models.Base;
using System.Linq.Expressions;
using LiteDB;

namespace GalvaTro.DbBase
{
    /// <summary>
    /// 数据库基类
    /// </summary>
    /// <typeparam name="TInstance">实例类型</typeparam>
    /// <typeparam name="TModel">映射类</typeparam>
    public abstract class DbModelBase<TInstance, TModel> : LiteDbBase<TInstance>
        where TInstance : class
        where TModel : BaseDb, new()
    {
        /// <summary>
        /// The collection name used by every call and by DelAll's drop.
        /// </summary>
        private readonly string _key;

        /// <summary>
        /// Called from the constructors, so an override runs before the derived class's constructor
        /// body has set any of its fields.
        /// </summary>
        public abstract void SetEnsure(LiteCollection<TModel> collection);

        protected DbModelBase()
        {
            // _key must be assigned before SetEnsure, because GetCollection reads it.
            _key = typeof(TInstance).Name;

            SetEnsure(GetCollection());
        }

        protected DbModelBase(string key)
        {
            _key = key;

            SetEnsure(GetCollection());
        }

        /// <summary>
        /// Ids that LiteDB generates for this collection are ObjectIds.
        /// </summary>
        protected LiteCollection<TModel> GetCollection() =>
            (LiteCollection<TModel>)LiteData().GetCollection<TModel>(_key, BsonAutoId.ObjectId);

        #region 存储提取

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public virtual bool Exists(Expression<System.Func<TModel, bool>> where)
        {
            return GetCollection().Exists(where);
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool Add(TModel data)
        {
            // LiteDB rejects a duplicate _id by throwing, so this returns true or throws and never
            // returns false.
            GetCollection().Insert(data);

            return true;
        }

        /// <summary>
        /// 添加或更新数据
        /// 先查是否存在
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool AddOrUpdate(TModel data)
        {
            // Exists then Update or Insert is two separate calls, so they run under one lock.
            lock (LiteDbConfig.Lock)
            {
                var collection = GetCollection();

                // Matches on Id alone. An existing record is replaced through Update, whose bool
                // result is passed back.
                if (collection.Exists(x => x.Id == data.Id))
                {
                    return collection.Update(data);
                }

                collection.Insert(data);

                return true;
            }
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual void Adds(List<TModel> data)
        {
            // An empty list returns before the database is touched.
            if (data.Count == 0)
                return;

            GetCollection().Insert(data);
        }

        /// <summary>
        /// 添加或更新数据
        /// 先查是否存在
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual void AddsVerify(List<TModel> data)
        {
            if (data.Count == 0)
                return;

            var collection = GetCollection();

            // Each model is checked and written on its own without the shared lock, and the
            // results of Update are discarded.
            foreach (var model in data)
            {
                if (!collection.Exists(x => x.Id == model.Id))
                {
                    collection.Insert(model);
                }
                else
                {
                    collection.Update(model);
                }
            }
        }

        #endregion

        #region 删除

        public virtual bool Del(string id)
        {
            // Returns false when no document has this id.
            return GetCollection().Delete(id);
        }

        public virtual bool Del(TModel data)
        {
            // Only data.Id is used; the other fields play no part in the delete.
            return GetCollection().Delete(data.Id);
        }

        public virtual int Del(Expression<System.Func<TModel, bool>> where)
        {
            // Returns the number of documents removed.
            return GetCollection().DeleteMany(where);
        }

        public virtual void DelAll()
        {
            // Drops the whole collection instead of deleting documents, then recreates it with its
            // indexes.
            LiteData().DropCollection(_key);

            SetEnsure(GetCollection());
        }

        #endregion

        #region 更新

        public virtual bool Update(TModel data)
        {
            // Returns false when the collection has no document with data.Id.
            return GetCollection().Update(data);
        }

        #endregion

        #region 查询

        public virtual TModel FindOne(string id)
        {
            // Returns null when nothing matches.
            return GetCollection().FindOne(x => x.Id == id);
        }

        public virtual TModel FindOne(Expression<System.Func<TModel, bool>> where)
        {
            return GetCollection().FindOne(where);
        }

        public virtual IEnumerable<TModel> FindAll(Expression<System.Func<TModel, bool>> where)
        {
            // A skip of 0 and a limit of int.MaxValue return every match.
            return GetCollection().Find(where, 0, int.MaxValue);
        }

        /// <summary>
        /// DbCacheModelBase does not override this overload, so it always reads the database, even
        /// for cached repositories.
        /// </summary>
        public virtual IEnumerable<TModel> FindAll(Query where)
        {
            return GetCollection().Find(where, 0, int.MaxValue);
        }

        public virtual IEnumerable<TModel> FindAll()
        {
            return GetCollection().FindAll();
        }

        public virtual int Count(Expression<System.Func<TModel, bool>> where)
        {
            return GetCollection().Count(where);
        }

        public virtual int Count()
        {
            return GetCollection().Count();
        }

        #endregion

        #region 扩展

        //返回总数和数据
        public virtual (int count, List<TModel> list) FindAllByPage<TKey>(Expression<System.Func<TModel, bool>> where,
            System.Func<TModel, TKey> orderSelector = null, bool isDescending = true, int page = 1, int limit = 10)
        {
            return FindAllByPage(where, orderSelector, isDescending, null, page, limit);
        }

        public virtual (int count, List<TModel> list) FindAllByPage(Expression<System.Func<TModel, bool>> where,
            int page = 1, int limit = 10)
        {
            // The int type argument only satisfies the generic signature; with a null selector no
            // ordering is applied.
            return FindAllByPage<int>(where, null, false, null, page, limit);
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="where">条件</param>
        /// <param name="orderSelector">排序的字段</param>
        /// <param name="isDescending">是否降序</param>
        /// <param name="thenOrder">排序后调用其他的函数，如ThenOrderBy等函数</param>
        /// <param name="page">页数</param>
        /// <param name="limit">每页限制多少个</param>
        /// <returns>WhereCount总数 Result结果</returns>
        public virtual (int count, List<TModel> list) FindAllByPage<TKey>(Expression<System.Func<TModel, bool>> where,
            System.Func<TModel, TKey> orderSelector = null, bool isDescending = true,
            System.Func<IOrderedEnumerable<TModel>, IOrderedEnumerable<TModel>> thenOrder = null, int page = 1,
            int limit = 10)
        {
            // ToList inside DataConverterList runs the deferred LiteDB query and sort at this
            // point.
            return DataConverterList(QueryByPage(_key, where, orderSelector, isDescending, thenOrder, page, limit));
        }

        #endregion
    }
}
