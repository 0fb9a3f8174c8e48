using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Jalsanix.Core.UI.ProgressSpinners
{
  public class ucSpinnerApple : UserControl, INotifyPropertyChanged, IComponentConnector
  {
    private Storyboard spinnerStoryboard;
    internal ucSpinnerApple _this;
    internal Canvas spinner_1;
    internal Grid LayoutRoot;
    internal System.Windows.Shapes.Rectangle Rectangle01;
    internal System.Windows.Shapes.Rectangle Rectangle02;
    internal System.Windows.Shapes.Rectangle Rectangle03;
    internal System.Windows.Shapes.Rectangle Rectangle04;
    internal System.Windows.Shapes.Rectangle Rectangle05;
    internal System.Windows.Shapes.Rectangle Rectangle06;
    internal System.Windows.Shapes.Rectangle Rectangle07;
    internal System.Windows.Shapes.Rectangle Rectangle08;
    internal System.Windows.Shapes.Rectangle Rectangle09;
    internal System.Windows.Shapes.Rectangle Rectangle10;
    internal System.Windows.Shapes.Rectangle Rectangle11;
    internal System.Windows.Shapes.Rectangle Rectangle12;
    private bool _contentLoaded;

    public ucSpinnerApple()
    {
      this.InitializeComponent();
      this.spinnerStoryboard = this.TryFindResource("spinner") as Storyboard;
    }

    private void SpinnerColorChanged()
    {
      this.NotifyPropertyChanged<Brush>(() => this.SpinnerColor);
    }

    private static readonly DependencyProperty SpinnerColorProperty = DependencyProperty.Register(
      "SpinnerColor",
      typeof(Brush),
      typeof(ucSpinnerApple),
      new FrameworkPropertyMetadata(Brushes.Black, (s, e) =>
      {
        var spinner = s as ucSpinnerApple;
        if (spinner != null)
          spinner.SpinnerColorChanged();
      })
      {
        BindsTwoWayByDefault = true
      });

    public Brush SpinnerColor
    {
      get
      {
        return (Brush) this.GetValue(ucSpinnerApple.SpinnerColorProperty);
      }
      set
      {
        this.SetValue(ucSpinnerApple.SpinnerColorProperty, value);
        this.SpinnerColorChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
    {
      LambdaExpression lambdaExpression = property;
      MemberExpression memberExpression;
      if (lambdaExpression.Body is UnaryExpression)
        memberExpression = (MemberExpression) ((UnaryExpression) lambdaExpression.Body).Operand;
      else
        memberExpression = (MemberExpression) lambdaExpression.Body;
      this.OnPropertyChanged(memberExpression.Member.Name);
    }

    /// <summary>Notifies registered clients that a property value has changed.</summary>
    /// <param name="propertyName">
    /// Name of the property used to notify clients; null if all the properties have changed.
    /// </param>
    public void OnPropertyChanged(string propertyName)
    {
      try
      {
        if (this.PropertyChanged == null)
          return;
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
      catch
      {
      }
    }

    private void _this_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.IsVisible)
        this.spinnerStoryboard.Begin();
      else
        this.spinnerStoryboard.Stop();
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent(this, new Uri("/Jalsanix.Core;component/ui/progressspinners/ucspinnerapple.xaml", UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          this._this = (ucSpinnerApple) target;
          this._this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this._this_IsVisibleChanged);
          break;
        case 2:
          this.spinner_1 = (Canvas) target;
          break;
        case 3:
          this.LayoutRoot = (Grid) target;
          break;
        case 4:
          this.Rectangle01 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 5:
          this.Rectangle02 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 6:
          this.Rectangle03 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 7:
          this.Rectangle04 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 8:
          this.Rectangle05 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 9:
          this.Rectangle06 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 10:
          this.Rectangle07 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 11:
          this.Rectangle08 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 12:
          this.Rectangle09 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 13:
          this.Rectangle10 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 14:
          this.Rectangle11 = (System.Windows.Shapes.Rectangle) target;
          break;
        case 15:
          this.Rectangle12 = (System.Windows.Shapes.Rectangle) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }
  }
}
