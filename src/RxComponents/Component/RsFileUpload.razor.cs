/*
 * Renders an upload panel with an optional live camera preview and capture button, a drop zone
 * around an InputFile, and a list of the current files with delete buttons. A file picked or
 * dropped goes to LoadFiles, which writes it at once under UploadPath with a random server name
 * and records it in FileList. A camera frame comes back from page script through ProcessImage as a
 * data URL and is decoded and written the same way. FileList is the shared state: it drives the
 * rendered list, disables the capture button and decides cleanup. Save marks entries completed,
 * and Dispose stops the camera and deletes every file whose entry is still not completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using BlazorDownloadFile;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;


using Telerik.Blazor;
using Telerik.Blazor.Components;

using Toolbelt.Blazor.FileDropZone;

using Elvavo.RxControls;

using JalveTec.Common;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;
using JalveTec.Services;

using static System.Net.Mime.MediaTypeNames;



#nullable disable
namespace JalveTec.RxComponents.Component
{
    public class RsFileUpload : RsComponentBase, IDisposable
    {

        /// <summary>
        /// Every script call below passes AppDataSvc.LoginInfo as its first argument to
        /// JS.TryInvokeAsync.
        /// </summary>
        [Inject] AppDataService AppDataSvc { get; set; } = null;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] NavigationManager NavManager { get; set; } = null;
        [Inject] CommonJSRuntime JS { get; set; }= null;
        [Inject] private IKTTheme KTTheme { get; set; } = null;

        

        private bool IsShowError { get; set; } = false;
        private bool isLoading;

        private List<IBrowserFile> loadedFiles = new List<IBrowserFile>();
        /// <summary>
        /// 1073741824 bytes is 1024 × 1024 × 1024. It is the read limit handed to OpenReadStream in
        /// LoadFiles, so a larger file throws inside that file's try block and is only logged.
        /// </summary>
        private long maxFileSize = 1073741824L;
        /// <summary>
        /// GetMultipleFiles throws when more files than this are chosen at once. That call sits
        /// outside the per-file try, so a selection of 11 or more saves none of them.
        /// </summary>
        private int maxAllowedFiles =10;



        /// <summary>
        /// Lists both uploaded and captured files. Each entry's ServerFileName is the name on disk
        /// under UploadPath and its Name is the name shown to the user; DataBind may replace the
        /// whole list.
        /// </summary>
        public List<RsFileInfo> FileList= new List<RsFileInfo>();

       

        [Parameter]public string UploadPath { get; set; } = AppCommon.UploadImgPath;

        [Parameter] public bool IsImgMode { get; set; } = false;
        [Parameter] public string Accept { get; set; } = null; //""image/jpeg" ","image/*" 
        /// <summary>
        /// Not a parameter; OnAfterRenderAsync sets it so the camera block renders before the
        /// camera is started.
        /// </summary>
        public bool ShowVideo { get; set; } = false;
        [Parameter] public bool UseVideoCapture { get; set; } = false;
        [Parameter] public RsTextBoxTypes Type { get; set; }
        [Parameter] public string Width { get; set; } = "100%";
        [Parameter] public string ControlClass { get; set; } // l-65 d-f

        [Parameter] public string Class { get; set; } //필요시 override
        /// <summary>
        /// Base classes that OnInitialized extends once with state and style classes.
        /// </summary>
        public string _Class { get; set; } = "form-control w-f-14 f-ns-normal d-flex p-2";

        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public object ItemSource { get; set; }
        [Parameter] public string Path { get; set; }
        [Parameter] public EventCallback<RsSelectArgs> OnChagned { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public string TextField { get; set; }
        [Parameter] public string ValueField { get; set; }
        [Parameter] public DropDownScrollMode ScrollMode { get; set; } = DropDownScrollMode.Scrollable;
        [Parameter] public RsControlStyle ControlStyle { get; set; } = RsControlStyle.Basic;
        

        


        public object _Value;
        [Parameter] public object Value { get => _Value; set => _Value = value; }

        



        /// <summary>
        /// Example: IsRequired true, ControlStyle Solid and Class "x" give "form-control w-f-14
        /// f-ns-normal d-flex p-2 rs-isrequired form-control-solid x". This runs once per instance,
        /// so later parameter changes do not rebuild _Class, and a null Class leaves a trailing
        /// space.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            if (IsRequired)
            {
                _Class += " rs-isrequired";
            }
            if(ControlStyle == RsControlStyle.Solid)
            {
                _Class += " form-control-solid";
            }
            else if(ControlStyle == RsControlStyle.Transparent)
            {
                _Class += " form-control-transparent";
            }

            _Class = _Class + " " + Class;
        }

        [CascadingParameter] public BaseLayout Layout { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // False on the first render; the block appears only after OnAfterRenderAsync sets
            // ShowVideo.
            if (ShowVideo)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "card card-flush mb-1");
                __builder.AddMarkupContent(2,
                    "<div class=\"card-body d-flex justify-content-center pt-1\">" +
                    "<video id=\"videoFeed\" width=\"510\" height=\"380\" class=\"rounded\"></video>\r\n" +
                    "<canvas class=\"d-none\" id=\"currentFrame\" width=\"510\" height=\"380\"></canvas></div>\r\n");

                __builder.OpenElement(3, "div");
                // The footer with both camera buttons is hidden when UseVideoCapture is false,
                // which also happens after the camera fails to start.
                __builder.AddAttribute(4, "class", "card-footer p-0 pb-2 d-flex justify-content-center " + (UseVideoCapture ? "" : "d-none"));
                __builder.AddAttribute(5, "style", "margin-top:0px");
                // This button calls the page function changeVideo directly from markup and never
                // reaches .NET.
                __builder.AddMarkupContent(6,
                    "<button class=\"btn btn-light-primary mb-1 min-w-80px\" data-camera-idx=\"0\" onclick=\"changeVideo(this, 'videoFeed')\" style=\"margin-left:10px;z-index:1\">" +
                    "<i class=\"fa-solid fa-camera-rotate\"></i>\r\n변경\r\n</button>\r\n");

                __builder.OpenElement(7, "button");
                __builder.AddAttribute(8, "class", "btn btn-primary mb-1 min-w-300px");
                __builder.AddAttribute(9, "style", "margin-left:10px;z-index:1");
                // Any entry in FileList, uploaded or captured, disables capture, so the list holds
                // at most one captured frame unless files already exist.
                __builder.AddAttribute(10, "disabled", CaptureIsDisabled);
                __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CaptureFrame));
                __builder.AddMarkupContent(12, "<i class=\"fa-solid fa-camera\"></i>\r\n캡쳐\r\n");
                __builder.CloseElement();

                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.OpenElement(13, "div");
            // Name-only overload, so the div gets a valueless class attribute.
            __builder.AddAttribute(14, "class");
            if (!String.IsNullOrEmpty(Title))
            {
                __builder.OpenElement(15, "label");
                __builder.AddAttribute(16, "for", ID);
                __builder.AddAttribute(17, "class", (IsRequired ? "required" : "") + " " + TitleClass);
                __builder.AddContent(18, Title);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n\r\n");

            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "card card-bordered mx-4");
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", "card-body");

            // Files dropped on the zone reach the wrapped InputFile, so dragging and picking both
            // end in LoadFiles.
            __builder.OpenComponent<FileDropZone>(24);
            __builder.AddComponentParameter(25, "class", "drop-zone p-1");
            __builder.AddAttribute(26, "ChildContent", (RenderFragment)(dropZone =>
            {
                dropZone.OpenComponent<InputFile>(27);
                dropZone.AddComponentParameter(28, "name", "file1");
                dropZone.AddComponentParameter(29, "class", "form-control w-300px");
                dropZone.AddComponentParameter(30, "accept", Accept);
                dropZone.AddComponentParameter(31, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, LoadFiles));
                dropZone.CloseComponent();
                dropZone.AddMarkupContent(32, "\r\n");

                dropZone.OpenElement(33, "div");
                dropZone.OpenElement(34, "div");
                dropZone.AddAttribute(35, "class", "row");
                dropZone.AddMarkupContent(36, "<strong class=\"col-lg-2 col-form-label text-lg-right\">파일 목록:</strong>\r\n");

                dropZone.OpenElement(37, "div");
                dropZone.AddAttribute(38, "class", "col-lg-10");
                dropZone.OpenElement(39, "div");
                dropZone.AddAttribute(40, "class", "dropzone dropzone-queue mb-2");

                dropZone.OpenElement(41, "div");
                dropZone.AddAttribute(42, "class", "dropzone-panel mb-lg-0 mb-2 d-none");
                dropZone.OpenElement(43, "a");
                dropZone.AddAttribute(44, "class", "dropzone-select btn btn-sm btn-primary me-2");
                // Attach opens the file dialog from script; this panel is hidden with d-none.
                dropZone.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Attach));
                dropZone.AddMarkupContent(46, "파일 선택");
                dropZone.CloseElement();
                dropZone.AddMarkupContent(47, "\r\n");
                dropZone.AddMarkupContent(48, "<a class=\"dropzone-remove-all btn btn-sm btn-light-primary\">Remove All</a>");
                dropZone.CloseElement();
                dropZone.AddMarkupContent(49, "\r\n");

                dropZone.OpenElement(50, "div");
                dropZone.AddAttribute(51, "class", "dropzone-items wm-200px");
                // Every iteration reuses sequence numbers 52 to 83, which is how Blazor's diff
                // expects loop content to be numbered.
                foreach (var file in FileList)
                {
                    dropZone.OpenElement(52, "div");
                    dropZone.AddAttribute(53, "class", "dropzone-item dz-processing dz-success dz-complete");
                    dropZone.AddAttribute(54, "style");
                    dropZone.AddAttribute(55, "id");

                    dropZone.OpenElement(56, "div");
                    dropZone.AddAttribute(57, "class", "dropzone-file");
                    dropZone.OpenElement(58, "div");
                    dropZone.AddAttribute(59, "class", "dropzone-filename");
                    dropZone.AddAttribute(60, "title", "some_image_file_name.jpg");
                    dropZone.OpenElement(61, "span");
                    dropZone.AddAttribute(62, "data-dz-name");
                    dropZone.AddContent(63, file.Name);
                    dropZone.CloseElement();
                    dropZone.AddMarkupContent(64, "\r\n");
                    dropZone.OpenElement(65, "strong");
                    dropZone.AddAttribute(66, "class", "ms-3");
                    dropZone.AddMarkupContent(67, "\r\n(\r\n");
                    dropZone.OpenElement(68, "span");
                    dropZone.AddAttribute(69, "data-dz-size");
                    dropZone.OpenElement(70, "strong");
                    // Integer division: 1500 bytes shows as 1 KB and 500 bytes as 0 KB.
                    dropZone.AddContent(71, file.Size / 1024);
                    dropZone.CloseElement();
                    dropZone.AddMarkupContent(72, " KB\r\n");
                    dropZone.CloseElement();
                    dropZone.AddMarkupContent(73, "\r\n)\r\n");
                    dropZone.CloseElement();
                    dropZone.CloseElement();
                    dropZone.AddMarkupContent(74, "\r\n<div class=\"dropzone-error\" data-dz-errormessage></div>");
                    dropZone.CloseElement();
                    dropZone.AddMarkupContent(75, "\r\n");

                    dropZone.AddMarkupContent(76,
                        "<div class=\"dropzone-progress\"><div class=\"progress\" style=\"opacity: 0;\">" +
                        "<div class=\"progress-bar bg-primary\" role=\"progressbar\" aria-valuemin=\"0\" aria-valuemax=\"100\" aria-valuenow=\"0\" data-dz-uploadprogress style=\"opacity: 0; width: 100%;\"></div>" +
                        "</div></div>\r\n");

                    dropZone.OpenElement(77, "div");
                    dropZone.AddAttribute(78, "class", "dropzone-toolbar");
                    dropZone.OpenElement(79, "span");
                    dropZone.AddAttribute(80, "class", "dropzone-delete");
                    dropZone.AddAttribute(81, "data-dz-remove", "");
                    // C# foreach gives each iteration a fresh file variable, so each delete button
                    // removes its own entry.
                    dropZone.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { RemoveFile(file); }));
                    dropZone.AddMarkupContent(83, "<i class=\"bi bi-x fs-1\"></i>");
                    dropZone.CloseElement();
                    dropZone.CloseElement();

                    dropZone.CloseElement();
                }
                dropZone.CloseElement();

                dropZone.CloseElement();
                dropZone.AddMarkupContent(84, "\r\n");
                dropZone.AddMarkupContent(85, "<span class=\"form-text text-muted d-none\">Max file size is 1MB and max number of files is 5.</span>");
                dropZone.CloseElement();

                dropZone.CloseElement();
                dropZone.CloseElement();
            }));
            __builder.CloseComponent();

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(86, "\r\n\r\n");

            // The hover class switches the drop zone to an orange dashed border.
            __builder.AddMarkupContent(87,
                "<style>\r\n\r\n" +
                "    .drop-zone {\r\n" +
                "        padding: 32px;\r\n" +
                "        border: dashed 2px transparent;\r\n" +
                "        transition: border linear 0.2s;\r\n" +
                "    }\r\n\r\n" +
                "        .drop-zone.hover {\r\n" +
                "            border: dashed 2px darkorange;\r\n" +
                "        }\r\n\r\n" +
                "</style>");
        }

        InputFile inputFile { get; set; }

        /// <summary>
        /// Handles the InputFile change. Each file is named, listed and copied to disk in its own
        /// try block, so one failure does not stop the rest; the EventCallback re-renders the
        /// component when this finishes.
        /// </summary>
        async Task LoadFiles(InputFileChangeEventArgs e)
        {
            isLoading = true;

            foreach (var file in e.GetMultipleFiles(maxAllowedFiles))
            {
                try
                {
                    string fileName = "";
                    // GetRandomFileName yields an 8-character name with a random 3-character
                    // extension. Outside image mode that random extension is kept.
                    if (!IsImgMode)
                    {
                        fileName = System.IO.Path.GetRandomFileName();
                    }
                    else
                    {
                        // Image mode swaps the random extension for the uploaded file's extension.
                        // A random "k3x9p2qa.r7t" plus an upload "photo.JPG" gives "k3x9p2qa.JPG".
                        fileName = System.IO.Path.GetRandomFileName();
                        string changefileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                        string ext = System.IO.Path.GetExtension(file.Name);
                        fileName = changefileName + ext;
                    }


                    // The entry is added before the disk write. If the write or copy throws, the
                    // entry stays listed and the exception is only printed.
                    FileList.Add(new RsFileInfo
                    {
                        ContentType = file.ContentType,
                        Name = file.Name,
                        ServerFileName = fileName,
                        Size = file.Size,
                    });

                    var path = System.IO.Path.Combine(UploadPath, fileName);


                    // FileMode.Create creates the file or overwrites an existing one at that path.
                    await using FileStream fs = new(path, FileMode.Create);
                    await file.OpenReadStream(maxFileSize).CopyToAsync(fs);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            isLoading = false;

        }

        /// <summary>
        /// Only empties the list. Files already written stay on disk, and Dispose no longer sees
        /// them.
        /// </summary>
        public void Clear()
        {
            FileList.Clear();
            StateHasChanged();
        }

        /// <summary>
        /// async void, so the awaited script call's outcome is not seen by the caller. It passes
        /// the InputFile's element reference to the page function triggerClick.
        /// </summary>
        private async void Attach()
        {
            await JS.TryInvokeAsync<object>(AppDataSvc.LoginInfo, "triggerClick", inputFile.Element);
        }

        /// <summary>
        /// Shows the error flag for 5 seconds. The reset runs on a pool thread, so it re-renders
        /// through InvokeAsync to get back onto the renderer's context.
        /// </summary>
        void DisplayErrorMessage()
        {
            IsShowError = true;
            StateHasChanged();
            _ = Task.Run(async () =>
            {
                await Task.Delay(5000);
                IsShowError = false;
                await InvokeAsync(StateHasChanged);
            });

        }

        /// <summary>
        /// Removes the entry first and then deletes its file. If Delete throws, the entry is
        /// already gone, the exception is swallowed and StateHasChanged is skipped.
        /// </summary>
        void RemoveFile(RsFileInfo file)
        {
            try                                  
            {
                FileList.Remove(file);
                string path = System.IO.Path.Combine(UploadPath, file.ServerFileName);
                System.IO.File.Delete(path);
                StateHasChanged();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Marking every entry completed keeps its file when Dispose runs. Files not saved before
        /// disposal are deleted.
        /// </summary>
        public void Save()
        {
            foreach (var file in FileList)
            {
                file.IsCompleted = true;
            }

        }


        /// <summary>
        /// Stopping the video is fire-and-forget on a pool thread, and any error from it is
        /// discarded. Disposal then goes straight on to deleting files.
        /// </summary>
        void IDisposable.Dispose()
        {
            _ = Task.Run(async () =>
            {
                try
                {

                    await JS.TryInvokeAsync<bool>(AppDataSvc.LoginInfo, "stopVideo","videoFeed");
                    
                }
                catch (Exception ex)
                {

                }
            }).GetAwaiter();




            // The lazy query is enumerated by the loop below; the list is not changed until after
            // the loop.
            var files = FileList.Where(x => x.IsCompleted == false);
            foreach(var file in files)
            {
                string path = System.IO.Path.Combine(UploadPath, file.ServerFileName);
                // File.Delete does not throw when the file is already missing, so entries removed
                // earlier cause no error.
                System.IO.File.Delete(path);
            }

            FileList.Clear();

        }




        /// <summary>
        /// True as soon as FileList has any entry; the capture button renders disabled through it.
        /// </summary>
        bool CaptureIsDisabled
        {
            get
            {
                if (FileList.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
           

        /// <summary>
        /// Passes the video and canvas ids and a reference to this component, so the page script
        /// can call back into ProcessImage.
        /// </summary>
        private async Task CaptureFrame()
        {
            Console.WriteLine("CaptureFrame");
            await JS.TryInvokeAsync<string>(AppDataSvc.LoginInfo, "getFrame", "videoFeed", "currentFrame", DotNetObjectReference.Create(this));
        }




        /// <summary>
        /// Called from page script with a data URL such as "data:image/png;base64,...". The part
        /// after the first comma is decoded; split and decode sit outside the try, so a malformed
        /// string throws back to the caller.
        /// </summary>
        [JSInvokable("ProcessImage")]
        public void ProcessImage(string imageString)
        {
            string[] imageStrings = imageString.Split(',');
            byte[] image = Convert.FromBase64String(imageStrings[1]);
            Console.WriteLine("CaptureFrame");

            try
            {
                string fileName ="";
                if (!IsImgMode)
                {
                    fileName = System.IO.Path.GetRandomFileName();
                }
                else
                {
                    // Image mode forces a .png extension; otherwise the random extension from
                    // GetRandomFileName is kept.
                    fileName = System.IO.Path.GetRandomFileName();
                    string changefileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    string ext = ".png";
                    fileName = changefileName + ext;
                }

                string path = System.IO.Path.Combine(UploadPath, fileName);
                
                // The file is written before the entry is added, so a write failure leaves
                // FileList unchanged.
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(image, 0, image.Length);
                }

                // The shown name is the current tick count plus ".png", for example
                // "638400000000000000.png".
                FileList.Add(new RsFileInfo
                {
                    ContentType = "image/png",
                    Name = DateTime.Now.Ticks.ToString()+".png",
                    ServerFileName = fileName,
                    Size=image.Length,
                });

                // This callback comes from script, not a Blazor event, so a re-render has to be
                // requested explicitly.
                StateHasChanged();

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception caught in process: {0}", ex);
            }
        }



        /// <summary>
        /// Copies a single file into memory with a 512000-byte read limit. Any exception, including
        /// the size limit, is discarded.
        /// </summary>
        private async Task OnInputFileChange(InputFileChangeEventArgs e)
        {
            try
            {
                await Task.Delay(0);
                var ms = new MemoryStream();
                await e.File.OpenReadStream(512000).CopyToAsync(ms);
                var bytes = ms.ToArray();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// On the first render only, when UseVideoCapture is set, ShowVideo is turned on and
        /// rendered so the video element exists before startVideo is asked to open camera 0.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);

                if (UseVideoCapture)
                {
                    ShowVideo = true;
                    await InvokeAsync(StateHasChanged);
                    var result = await JS.TryInvokeAsync<bool>(AppDataSvc.LoginInfo, "startVideo", "videoFeed", 0);
                    // A false result turns capture off, which hides the footer buttons, and shows
                    // a warning through the cascaded Layout.
                    if (!result)
                    {
                        UseVideoCapture = false;
                        Layout.SwalMessage(SweetAlertIcons.Warning, "카메라가 없거나 권한이 없습니다.");
                        await InvokeAsync(StateHasChanged);
                    }
                    else
                    {                        
                        ShowVideo = true;
                        await InvokeAsync(StateHasChanged);
                    }


                }

            }
        }


        /// <summary>
        /// Adopts the caller's list itself, not a copy, so later adds and removes change that list.
        /// Entries passed in with IsCompleted false have their files deleted on Dispose.
        /// </summary>
        public void DataBind(List<RsFileInfo> items)
        {
            FileList = null;
            FileList = items;

            StateHasChanged();
        }





    }
}
