/*
 * Stands in for Behavior<T> of System.Windows.Interactivity (the Blend SDK assembly, not served on
 * NuGet for this framework). Only what a behavior class uses is here: Attach/Detach to one object,
 * AssociatedObject, and the OnAttached/OnDetaching overrides.
 */
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            this.AssociatedObject = (T)dependencyObject;
            this.OnAttached();
        }

        public void Detach()
        {
            if (this.AssociatedObject == null)
                return;

            this.OnDetaching();
            this.AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
