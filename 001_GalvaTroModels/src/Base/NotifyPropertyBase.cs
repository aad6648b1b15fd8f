using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace GalvaTro.Models.Base
{
    /// <summary>
    /// 属性值存放在字典中的通知基类，属性名取自表达式或调用者名称
    /// </summary>
    public abstract class NotifyPropertyBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }

        protected T GetProperty<T>(Expression<Func<T>> expression)
        {
            return GetProperty<T>(GetPropertyName(expression));
        }

        protected T GetProperty<T>([CallerMemberName] string propertyName = null)
        {
            lock (_values)
            {
                return _values.TryGetValue(propertyName, out var value) ? (T)value : default(T);
            }
        }

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value)
        {
            return SetProperty(value, (Action<T>)null, GetPropertyName(expression));
        }

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value, Action saveHandler)
        {
            return SetProperty(value, _ => saveHandler?.Invoke(), GetPropertyName(expression));
        }

        /// <param name="changedCallback">值改变后调用，参数为旧值</param>
        protected bool SetProperty<T>(Expression<Func<T>> expression, T value, Action<T> changedCallback)
        {
            return SetProperty(value, changedCallback, GetPropertyName(expression));
        }

        protected bool SetProperty<T>(T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(value, (Action<T>)null, propertyName);
        }

        protected bool SetProperty<T>(T value, Action changedCallback, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(value, _ => changedCallback?.Invoke(), propertyName);
        }

        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(GetPropertyName(expression));
            return true;
        }

        protected bool SetProperty<T>(T value, Action<T> changedCallback, [CallerMemberName] string propertyName = null)
        {
            T old;
            lock (_values)
            {
                old = _values.TryGetValue(propertyName, out var last) ? (T)last : default(T);
                if (EqualityComparer<T>.Default.Equals(old, value)) return false;
                _values[propertyName] = value;
            }

            RaisePropertyChanged(propertyName);
            changedCallback?.Invoke(old);
            return true;
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression)
        {
            RaisePropertyChanged(GetPropertyName(expression));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames) RaisePropertyChanged(name);
        }
    }
}
