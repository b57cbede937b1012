/*
 * Renders a plain HTML select marked for the select2 script and connects it to .NET through JS
 * interop. BuildRenderTree writes an empty option, then one option per ItemsSource item, reading
 * text and value by the TextField and ValueField property names and marking the one equal to Value
 * as selected. After the first render it creates a DotNetObjectReference. On a thread-pool task,
 * half a second later, it calls RsSelect2.init with that reference and loads Value from ItemSource
 * through DataBind. The script reports selections to JS_Change_Value, which converts the text,
 * writes it back through DataUpdate and raises OnChagned. Setting Value after the first render
 * pushes it to the script through Refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsSelect2<TItem> : RsComponentBase, IDisposable
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", Class2);

            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + " " + TitleClass);
                builder.AddContent(5, Title);
                builder.CloseElement();
            }

            builder.OpenElement(6, "select");
            builder.AddAttribute(7, "class", _Class);
            builder.AddAttribute(8, "data-control", "select2");
            builder.AddAttribute(9, "id", ID);
            // Blazor renders a true boolean as a bare attribute and leaves it out when false, so
            // ReadOnly true disables the select.
            builder.AddAttribute(10, "disabled", ReadOnly);
            builder.AddAttribute(11, "name", ID);
            builder.AddAttribute(12, "data-bs-dismiss", "modal");
            builder.AddAttribute(13, "data-allow-clear", UseClear ? "true" : "false");
            builder.AddAttribute(14, "data-placeholder", Placeholder);
            // The leading option with an empty value gives the list an unselected state.
            builder.OpenElement(15, "option");
            builder.AddAttribute(16, "value");
            builder.CloseElement();
            // ItemsSource must be set before rendering; a null list throws here.
            foreach (var item in ItemsSource)
            {
                object text = EntityHelper.GetPropValue(item, TextField);
                object id = EntityHelper.GetPropValue(item, ValueField);
                bool isSelect = false;

                // Uses boxed Equals, so types must match: an int id 3 does not select a long Value
                // 3L. A null id throws.
                if ((id).Equals(Value))
                    isSelect = true;

                builder.OpenElement(17, "option");
                builder.AddAttribute(18, "value", id);
                // The boolean attribute appears only on the option whose id matched.
                builder.AddAttribute(19, "selected", isSelect);
                builder.AddContent(20, text);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        [Parameter]
        public RsTextBoxTypes Type { get; set; }

        [Parameter]
        public bool UseClear { get; set; } = false;

        [Parameter]
        public string Placeholder { get; set; } = "select an option";

        [Parameter]
        public string Class { get; set; } = "";
        [Parameter]
        public string Class2 { get; set; } = "";

        [Parameter]
        public IList<TItem> ItemsSource { get; set; }

        [Parameter]
        public object ItemSource { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; } = false;

        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public EventCallback<RsSelect2Args> OnChagned { get; set; }


        [Parameter]
        public string TextField { get; set; }
        [Parameter]
        public string ValueField { get; set; }

        public object _Value = null;

        [Parameter]
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // On object operands == compares references, so two separately boxed equal
                // numbers, such as two boxings of 5L, count as a change and trigger Refresh.
                if (!(_Value == value)) 
                {
                    _Value = value;
                    // Refresh does nothing until the first render has set IsRender.
                    Refresh();
                }
            }
        }
        [Parameter]
        public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;

        [Inject]
        private AppDataService AppDataSvc { get; set; }
        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; }
        [Inject]
        private NavigationManager NavManager { get; set; }
        [Inject]
        private CommonJSRuntime JS { get; set; }
        [Inject]
        private IKTTheme KTTheme { get; set; }

        private string _Class { get; set; } = "form-select ";
        private async void testClick()
        {
            await Clear();
        }

        private bool IsRender { get; set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (IsRequired)
            {
                _Class += " rs-isrequired";
            }

            if (ControlStyle == RsControlStyle.Solid)
            {
                _Class += " form-select-solid";
            }
            else if (ControlStyle == RsControlStyle.Transparent)
            {
                _Class += " form-select-transparent";
            }
            // Class goes last; its default empty string leaves a trailing space.
            _Class += " " + Class;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);

                // Set before the script is initialised, so Value changes from here on call the
                // script's refresh.
                IsRender = true;
                                // The reference is created once and kept for the component's
                                // lifetime, and released in Dispose. The script calls back
                                // through it by the name "Change_Value".
                                DotNet = DotNetObjectReference.Create(this);

                // The delay runs on the thread pool, and the init call is started without awaiting
                // it. DataBind therefore runs right after, and its Value change may reach the
                // script before init finishes.
                _ = Task.Run(async () =>
                {
                    await (Task.Delay(500));
                    JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsSelect2.init", ID,Type, DotNet, "Change_Value");
                    DataBind();

                });
            }
        }


        /// <summary>
        /// Copies the property at Path on ItemSource into Value, which calls Refresh when the
        /// reference differs; a null ItemSource leaves Value unchanged.
        /// </summary>
        public void DataBind()
        {
            try
            {
                if (ItemSource == null) return;
                Value = EntityHelper.GetPropValue(ItemSource, Path);
                
            }
            catch (Exception)
            {
                throw;
            }
            
        }
        /// <summary>
        /// Writes _Value back to the property at Path. The finally block re-renders even after the
        /// early return for a null ItemSource.
        /// </summary>
        public void DataUpdate()
        {
            try
            {
                try
                {
                    if (ItemSource == null) return;

                    EntityHelper.SetPropValue(ItemSource, Path, _Value);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
                StateHasChanged();
            }

        }


        /// <summary>
        /// Stays null until the first render, so Reload before then passes no reference to the
        /// script.
        /// </summary>
        private DotNetObjectReference<RsSelect2<TItem>> DotNet;

        [JSInvokable("Change_Value")]
        public async Task JS_Change_Value(string val)
        {
            try
            {
                await Task.Delay(0);
                // The incoming text is converted to the type the current value already has. A long
                // gets the parsed number, or 0 if parsing fails, for example null becomes 0. Other
                // numeric types get the text converted to their own type, or null. A non-number or
                // null value takes the raw text.
                if(_Value.IsNumber())
                {
                    if(_Value is long)
                    {
                        if(long.TryParse(val, out long long_val))
                        {
                            _Value = long_val;
                        }
                        else
                        {
                            _Value = 0L;
                        }
                    }
                    else
                    {
                        _Value = val.Converter(_Value.GetType());
                    }
                }
                else
                {
                    _Value = val;
                }


                // Writes the converted value to ItemSource and re-renders before the parent is
                // told.
                DataUpdate();

                if (OnChagned.HasDelegate)
                {
                    // The parent receives only the raw text from the script, not the converted
                    // value.
                    await OnChagned.InvokeAsync(new RsSelect2Args
                    {
                        Text = val
                    });
                }
                
            }
            catch (Exception e)
            {

                throw e;
            }
            finally
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Clears the script's selection, then runs the change path with null. The bound property
        /// and parent see the cleared value, for example 0L when the current value is a long.
        /// </summary>
        public async Task Clear()
        {
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsSelect2.clear", ID);
            await JS_Change_Value(null);
            StateHasChanged();
        }
        /// <summary>
        /// Sends the stored value to the script only after the first render. Any exception is
        /// caught and dropped, and callers cannot await the call.
        /// </summary>
        public async void Refresh()
        {
            try
            {
                if (IsRender)
                    await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsSelect2.refresh", ID, _Value);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs init again with the same reference and callback name; exceptions are caught and
        /// dropped.
        /// </summary>
        public async void Reload()
        {
            try
            {
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsSelect2.init", ID, Type, DotNet, "Change_Value");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The null-conditional call covers disposal before the first render created the reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            DotNet?.Dispose();
        }

    }
}
