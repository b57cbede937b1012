using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RxMES.Core.Model.SD;
using JalveTec.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;

namespace JalveTec.RxComponents.Component
{
    public class WidgetTimeline : RsComponentBase
    {
        #region Render

        /// <summary>
        /// The tab links' hrefs use the same "kt_timeline_widget_1_tab_" prefix plus period that
        /// RenderTabPane builds pane ids from, which is how each link finds its pane.
        /// </summary>
        private const string HeaderMarkup =
            "<div class=\"card-header pt-5\">" +
                "<h3 class=\"card-title align-items-start flex-column\">" +
                    "<span class=\"card-label fw-bold text-dark\">Data Schedule</span>" +
                    "<span class=\"text-gray-400 pt-2 fw-semibold fs-6\">...Comming Soon</span>" +
                "</h3>" +
                "<div class=\"card-toolbar\"><ul class=\"nav\">" +
                    "<li class=\"nav-item\"><a class=\"nav-link btn btn-sm btn-color-muted btn-active btn-active-light fw-bold px-4 me-1 active\" data-kt-timeline-widget-1=\"tab\" data-bs-toggle=\"tab\" href=\"#kt_timeline_widget_1_tab_day\">Day</a></li>" +
                    "<li class=\"nav-item\"><a class=\"nav-link btn btn-sm btn-color-muted btn-active btn-active-light fw-bold px-4 me-1\" data-kt-timeline-widget-1=\"tab\" data-bs-toggle=\"tab\" href=\"#kt_timeline_widget_1_tab_week\">Week</a></li>" +
                    "<li class=\"nav-item\"><a class=\"nav-link btn btn-sm btn-color-muted btn-active btn-active-light fw-bold px-4 me-1\" data-kt-timeline-widget-1=\"tab\" data-bs-toggle=\"tab\" href=\"#kt_timeline_widget_1_tab_month\">Month</a></li>" +
                "</ul></div>" +
            "</div>";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card card-flush h-xl-100");
            // The string is inserted as raw HTML, not escaped text.
            builder.AddMarkupContent(2, HeaderMarkup);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card-body pb-0");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tab-content");
            // Only the day pane starts active, matching the header's Day link, which is the one
            // marked active.
            RenderTabPane(builder, 7, "day", true);
            RenderTabPane(builder, 8, "week", false);
            RenderTabPane(builder, 9, "month", false);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderTabPane(RenderTreeBuilder builder, int sequence, string period, bool active)
        {
            // The region scopes the pane's inner sequence numbers 0–11, so the same helper serves
            // all three panes.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", active ? "tab-pane active" : "tab-pane");
            // For example, period "week" gives "kt_timeline_widget_1_tab_week", the target of the
            // Week link.
            builder.AddAttribute(2, "id", "kt_timeline_widget_1_tab_" + period);
            builder.AddAttribute(3, "role", "tabpanel");
            builder.AddAttribute(4, "aria-labelledby", period + "-tab");
            builder.AddAttribute(5, "data-kt-timeline-widget-1-blockui", "true");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "table-responsive pb-10");
            builder.OpenElement(8, "div");
            // Container id for the timeline: with ID "t1" the day pane gets "t1_day", the id
            // passed to the script.
            builder.AddAttribute(9, "id", ID + "_" + period);
            builder.AddAttribute(10, "class", "vis-timeline-custom h-350px min-w-700px");
            // Hands the theme's "media/" asset path to the page through a data attribute.
            builder.AddAttribute(11, "data-kt-timeline-widget-1-image-root", KTTheme.getAssetPath("media/"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// The containers exist in the page only after a render, so the lists are built and the
        /// script is called on the first one.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            if (firstRender)
            {
                DataBind();
                // Items and Groups are passed as script arguments, so their lower-case property
                // names are what the script receives.
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.timelineInit", ID + "_day", Items, Groups);
            }
        }

        #endregion

        #region Inject

        [Inject]
        private IKTTheme KTTheme { get; set; } = null;

        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private Common.Services.CommonJSRuntime JS { get; set; } = null;

        #endregion



        #region Parameter

        [Parameter]
        public ProjectMaster Project { get; set; }
        /// <summary>
        /// A null value is treated as an empty list by DataBind.
        /// </summary>
        [Parameter]
        public ObservableCollection<ProjectTodo> Todos { get; set; }

        #endregion

        #region Variables

        private string _Groups { get; set; }
        private string _Items { get; set; }
        #endregion

        #region Method
        /// <summary>
        /// Rebuilds both lists from scratch; clearing them first keeps a repeated call from adding
        /// duplicates.
        /// </summary>
        private void DataBind()
        {
            Groups.Clear();
            Items.Clear();
            // Gives each group a 1-based order that follows the FrDate sort.
            int itemid = 1;
            // Todos not yet given (null) draws an empty timeline.
            foreach (var todo in (Todos ?? new()).OrderBy(x=>x.FrDate).ToList())
            {
                string progress = "";
                string progresscolor = "";
                string todates = "";
                // Three cases: not started yet gives "20%" warning, past ToDate gives "100%"
                // success, and in between a day ratio with primary.
                if(DateTime.Now > todo.FrDate)
                {
                    if (DateTime.Now > todo.ToDate )
                    {
                        progress = "100%";
                        progresscolor = "success";
                    }
                    else
                    {
                        TimeSpan DateDiff   = todo.ToDate -todo.FrDate   ;
                        // Whole days elapsed over whole days planned, truncated: started 3 days
                        // ago on a 10-day task gives "30%". A span under one day counts as one
                        // day, so such a task shows "0%".
                        progress = Math.Truncate((DateTime.Now - todo.FrDate).Days / (double)Math.Max(DateDiff.Days, 1) * 100 ).ToString() + "%" ;
                        progresscolor = "primary";
                    }
                }
                else
                {
                    progress = "20%";
                    progresscolor = "warning";
    
                }

                if (todo.FrDate.ToString("yyyy-MM-dd") == todo.ToDate.ToString("yyyy-MM-dd"))
                {
                    todates = null;
                }
                else
                {
                    todates = todo.ToDate.ToString("yyyy-MM-dd");
                }

                Groups.Add(new ChartGroupDates()
                {
                    id = todo.ID,
                    content = todo.Title,
                    frdate = todo.FrDate.ToShortDateString(),
                    todate = todo.ToDate.ToShortDateString(),
                    order = itemid
                });
                Items.Add(new ChartItemDates()
                {
                    id = todo.ID,
                    group = todo.ID,
                    start = todo.FrDate.ToString("yyyy-MM-dd"),
                    end = todates,
                    content = todo.Tags ?? "",
                    progress = progress,
                    color = progresscolor,
                    users = new string[] { }
                }
                );
                itemid++;
            }
        }

        private List<ChartGroupDates> Groups { get; set; } = new List<ChartGroupDates>();
        private List<ChartItemDates> Items { get; set; } = new List<ChartItemDates>();
        #endregion

        #region Class
        /// <summary>
        /// Shape of one timeline row as handed to the script.
        /// </summary>
        public class ChartGroupDates
        {
            public long id { get; set; }
            public string content { get; set; }
            public int order { get; set; }
            public string frdate { get; set; }
            public string todate { get; set; }

        }

        public class ChartItemDates
        {
            public long id { get; set; }
            public long group { get; set; }
            public string start { get; set; }
            public string end { get; set; }
            public string content { get; set; }
            public string progress { get; set; }
            public string color { get; set; }
            public string[] users { get; set; }
        }
        #endregion
    }
}
