/*
 * Shows alert popups through the page script function AppCommon.showSwal and passes the user's
 * answer back into .NET. The component renders nothing. Once it has rendered, it holds a
 * DotNetObjectReference that the script uses to call OnClose. Show opens an alert and does not
 * wait for the answer. ShowDialog tags the alert with a generated ID and records it in
 * WatingQueue. A background loop then polls that entry until OnClose marks it received or the
 * timeout passes, and hands the result to the caller's callback. Every close also raises
 * OnChagned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using JalveTec.RsComponent;
using JalveTec.Services;
using JalveTec.Models;

using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using Elvavo.RxControls.Data.Entity;
using Microsoft.AspNetCore.Components.Forms;
using System.Text.Json;
using System.Collections.Concurrent;
using System.ComponentModel;
using Microsoft.JSInterop;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http.Features;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.IO;
using System.Net.Http;
using BlazorDownloadFile;
using JalveTec.Common;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;

namespace JalveTec.RxComponents.Component
{
	public class RsSweetAlert : RsComponentBase
	{
		#region Inject
		[Inject] AppDataService AppDataSvc { get; set; } = null!;
		[Inject] IBlazorDownloadFileService DownFileService { get; set; } = null!;
		[Inject] NavigationManager NavManager { get; set; } = null!;
		[Inject] CommonJSRuntime JS { get; set; } = null!;
		[Inject] IKTTheme KTTheme { get; set; } = null!;

		#endregion

		#region Parameter
		[Parameter] public EventCallback<RsSweetAlertArgs> OnChagned { get; set; }
		#endregion

		#region Fileds

		/// <summary>
		/// One pending dialog. The script echoes ID back on close, and Js_OnClosed fills Result and
		/// sets IsRcv so the polling loop in ShowDialog can stop. Result stays Unknown if no answer
		/// arrives.
		/// </summary>
		public class RsSweetWaitQueue
		{
			public string ID { get; set; }

			public bool IsRcv { get; set; }

			public SweetAlertResult Result { get; set; } = SweetAlertResult.Unknown;
		}
		List<RsSweetWaitQueue> WatingQueue = new List<RsSweetWaitQueue>();
		private bool IsRendered { get; set; } = false;
		#endregion

		#region Building
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
		}
		/// <summary>
		/// Created after the first render and passed to the script so it can call Js_OnClosed under
		/// the name "OnClose".
		/// </summary>
		private Microsoft.JSInterop.DotNetObjectReference<RsSweetAlert> DotNet { get; set; }

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				await Task.Delay(10);
				IsRendered = true;
				DotNet = DotNetObjectReference.Create(this);
			}
		}

		#endregion


		#region Public Method
		public void Show(string message, SweetAlertIcons icon = SweetAlertIcons.Info)
		{
			RsSweetAlertOption opt = new RsSweetAlertOption { Contents = message, Icon = icon, IsShowCancelButton = false, ConfirmTitle = "Close", ConfirmClass = "btn btn-light" };

			Show(opt);
		}


		public async void Show(RsSweetAlertOption opt)
		{
			try
			{
				var cnt = 5;
				// Waits for the first render by polling once a second. cnt starts at 5 and the
				// loop breaks when it reaches 0, so the wait is about five seconds at most. If the
				// component still has not rendered, the alert is not shown and nothing is
				// reported.
				while (!IsRendered)
				{
					await Task.Delay(1000);
					cnt--;
					if (cnt == 0)
						break;
				}
				if (IsRendered)
				{
					// An empty task ID means Js_OnClosed matches no queue entry and only raises
					// OnChagned.
					await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.showSwal", DotNet, "OnClose", "", opt);
				}
			}
			catch (Microsoft.JSInterop.JSDisconnectedException)
			{
			}
			catch (Exception ex)
			{
				Console.WriteLine($"RsSweetAlert {ex.Message}");
			}
		}

		public async void ShowDialog(RsSweetAlertOption opt, int waitSec = 10, System.Action<SweetAlertResult> callback = null)
		{
			// task id 생성

			var queue = new RsSweetWaitQueue { ID = shortid.ShortId.Generate() };
			try
			{
				// que 추가
				WatingQueue.Add(queue);

				// The entry is added to the queue before the script call, so the ID can be found
				// even if the close comes back at once.
				await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.showSwal", DotNet, "OnClose", queue.ID, opt);

				Task.Run(async () =>
				{
					var dt = DateTime.Now;
					// Polls every 100 ms. With waitSec = 10, the loop ends either within about 100
					// ms of the answer or just after ten seconds, and in the second case callback
					// receives SweetAlertResult.Unknown.
					do
					{
						await Task.Delay(100);
					} while ((DateTime.Now - dt).TotalSeconds <= waitSec && !queue.IsRcv);

					// Runs the callback through the component's dispatcher, because this loop runs
					// on a thread-pool thread.
					await this.InvokeAsync(() =>
					{
						callback?.Invoke(queue.Result);
					});
				});
			}
			catch (Exception)
			{
			}
			finally
			{
			}
		}

		public async void Hide()
		{
			await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "AppCommon.hideModal", ID, "hide");
		}
		#endregion



		#region Javascript       
		[JSInvokable("OnClose")]
		public async Task<bool> Js_OnClosed(SweetAlertResult res, string? task_id = null)
		{
			try
			{
				// Alerts opened by Show send an empty ID, so they skip the lookup and only reach
				// OnChagned below.
				if (!string.IsNullOrEmpty(task_id))
				{
					// 해당 que 찾기
					var que = WatingQueue.FirstOrDefault(x => x.ID == task_id);
					// An ID with no matching entry is ignored rather than treated as an error.
					if (que is not null)
					{
						que.Result = res;
						que.IsRcv = true;
					}
				}

				if (OnChagned.HasDelegate)
					await OnChagned.InvokeAsync(new RsSweetAlertArgs() { Result = res });

				return true;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// Re-renders after each close, even when the handler throws.
				StateHasChanged();
			}
		}
		#endregion
	}
}
