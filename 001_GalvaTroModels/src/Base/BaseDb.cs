using System;

namespace GalvaTro.Models.Base
{
    /// <summary>
    /// 数据库映射类的基类
    /// </summary>
    public class BaseDb : NotifyPropertyBase
    {
        public BaseDb()
        {
            Id = LiteDB.ObjectId.NewObjectId().ToString();
        }

        public string Id
        {
            get { return GetProperty(() => Id); }
            set { SetProperty(() => Id, value); }
        }

        public DateTime DateTime
        {
            get { return GetProperty(() => DateTime); }
            set { SetProperty(() => DateTime, value); }
        }

        public virtual string Version
        {
            get { return GetProperty(() => Version); }
            set { SetProperty(() => Version, value); }
        }
    }
}
