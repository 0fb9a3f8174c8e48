using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Jalsanix.Core.UI
{
    /// <summary>
    /// Base View Model
    ///
    /// "a class with a generic method for getting a property name using an Expression"
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            LambdaExpression lambda = property as LambdaExpression;
            MemberExpression memberExpression;

            if (lambda.Body is UnaryExpression)
            {
                memberExpression = ((UnaryExpression)lambda.Body).Operand as MemberExpression;
            }
            else
            {
                memberExpression = lambda.Body as MemberExpression;
            }

            OnPropertyChanged(memberExpression.Member.Name);
        }

        public void OnPropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch
            {
                // We don't really care if we can't notify out change events
                // there may be cases when event will be null
            }
        }
        #endregion // INotifyPropertyChanged
    }
}
