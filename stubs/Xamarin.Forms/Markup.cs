// Stand-in for Xamarin.Forms: the C# markup helpers (Xamarin.Forms.Markup) the code calls.
using System;

namespace Xamarin.Forms.Markup
{
    public static class ElementExtensions
    {
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".",
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null) where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source));
            return bindable;
        }

        public static TBindable Invoke<TBindable>(this TBindable bindable, Action<TBindable> action) where TBindable : BindableObject
        {
            action?.Invoke(bindable);
            return bindable;
        }

        public static TBindable Assign<TBindable, TVariable>(this TBindable bindable, out TVariable variable) where TBindable : BindableObject, TVariable
        {
            variable = bindable;
            return bindable;
        }
    }

    public static class ViewInGridExtensions
    {
        public static TView Row<TView>(this TView view, int row) where TView : View { Grid.SetRow(view, row); return view; }
        public static TView Row<TView>(this TView view, int row, int span) where TView : View { Grid.SetRow(view, row); Grid.SetRowSpan(view, span); return view; }
        public static TView RowSpan<TView>(this TView view, int span) where TView : View { Grid.SetRowSpan(view, span); return view; }
        public static TView Column<TView>(this TView view, int column) where TView : View { Grid.SetColumn(view, column); return view; }
        public static TView Column<TView>(this TView view, int column, int span) where TView : View { Grid.SetColumn(view, column); Grid.SetColumnSpan(view, span); return view; }
        public static TView ColumnSpan<TView>(this TView view, int span) where TView : View { Grid.SetColumnSpan(view, span); return view; }
    }
}
