/*
 * Lets a user view and edit the field definitions (detail rows) that belong to one entity field
 * master record, then write them back to the database. After the first render it builds the grid's
 * column definitions and loads the master by EmID or EmName, falling back to the caller's
 * FieldItems as an unsaved set when no stored master is found. Master, FieldSet_Items and
 * SelectedItem hold the shared editing state. Grid events, option handlers and add/remove actions
 * change that state and set __IsNew, __IsUpdate or __IsRemove flags. SaveFieldSet then upserts the
 * master first, applies deletions, renumbers and writes changed rows, and reloads everything.
 */
using RxMES.Core.Model.System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using BlazorDownloadFile;
using System;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.Services;
using JalveTec.RxComponents.Component;
using JalveTec.RxComponents.C2024._01;
using Elvavo.RxEntityFramework;
using Elvavo.RxEntityFramework.DbDac;
using Elvavo.RxControls.Data.Entity;

namespace JalveTec.RxComponents.C2024_01
{
    [Route("/dev/2024.01/d021")]
    public partial class RwDataGridFieldEditor : BaseComponent
    {
        /// <summary>
        /// Id of the master to load. Zero means it is taken from FieldItems, or EmName is used
        /// instead. SaveFieldSet overwrites it with the saved id so the reload finds the same
        /// record.
        /// </summary>
        [Parameter]
        public int EmID { get; set; }
        /// <summary>
        /// Only consulted when EmID is not positive after the FieldItems fallback.
        /// </summary>
        [Parameter]
        public string EmName { get; set; }
        /// <summary>
        /// Full type name of the model, used only when building a new master. Its last
        /// dot-separated segment becomes the model name, e.g. "Shop.Model.Order" gives "Order".
        /// </summary>
        [Parameter]
        public string ModelFullName { get; set; }

        /// <summary>
        /// Caller-supplied field rows. They serve as a source for EmID and as the grid rows when no
        /// stored master matches.
        /// </summary>
        [Parameter]
        public List<EntityFieldDetail> FieldItems { get; set; }


        [Inject] AppDataService AppDataSvc { get; set; } = null;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] NavigationManager NavManager { get; set; } = null;
        [Inject] CommonJSRuntime JS { get; set; } = null;
        [Inject] JalveTec.RxComponents._keenthemes.IKTTheme KTTheme { get; set; } = null;

        /// <summary>
        /// Master record being edited. It stays null until LoadFieldSet finds or builds one. The
        /// option handlers check for null, while AddNewField, FindEntityProperty and SaveFieldSet
        /// read it directly.
        /// </summary>
        EntityFieldMaster Master { get ; set; }

    

        /// <summary>
        /// Reference to the code editor component; ShowCodeEditor simply forwards the item and path
        /// to its Show method.
        /// </summary>
        RwCodeEditor CodeEditor { get; set; }
        bool CodeEditor_IsShow { get; set; }
        object CodeEditor_ItemSource { get; set; }
        string CodeEditor_Path { get; set; }

    

        async Task ShowCodeEditor(object item, string path)
        {
            await CodeEditor.Show(item, path);
        }

        /// <summary>
        /// Called when the code editor changes a value, so the component re-renders and shows the
        /// edit.
        /// </summary>
        void CodeEditor_OnValueChanged()
        {
            Console.WriteLine(" CodeEditor OnValue Changed ****");
            StateHasChanged();    
        }

    
        /// <summary>
        /// Grid reference bound from the markup. Most handlers call UpdateLayout through ?. so they
        /// do nothing before the grid exists.
        /// </summary>
        RwDataGrid grid_fld { get; set; }
        /// <summary>
        /// Rows shown and edited in the grid. FieldIndex is their 1-based display order, and rows
        /// marked __IsRemove stay in the list until saved.
        /// </summary>
        List<EntityFieldDetail> FieldSet_Items { get; set; }
        /// <summary>
        /// Column descriptors for the grid, reusing EntityFieldDetail as the column definition
        /// type.
        /// </summary>
        List<EntityFieldDetail> FieldSet_Columns { get; set; }

        /// <summary>
        /// Row shown in the detail editor. It is the target of the option edits and of RemoveField.
        /// </summary>
        EntityFieldDetail SelectedItem { get; set; }


        /// <summary>
        /// Column setup and the first load run once, on the first render, after component
        /// references from the markup have been assigned.
        /// </summary>
        protected override async Task OnBaseAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                InitFieldSet();
                await LoadFieldSet();
            }


            await base.OnBaseAfterRenderAsync(firstRender);
        }



        /// <summary>
        /// Resolves the master in priority order: positive EmID, then EmName, then an unsaved
        /// master built from FieldItems. Stored masters also get their detail rows loaded. Any
        /// exception is logged rather than rethrown.
        /// </summary>
        public async Task LoadFieldSet()
        {
            try
            {
                BaseDac dac = AppCommon.CreateBaseDac();

                EntityFieldMaster entityData = null;
                // 엔티티 정보가 있는 경우 - 메인 데이터 로드


                if (EmID == 0 && FieldItems?.Count > 0)
                {
                    // With no id given, the first supplied row's EmID is used, e.g. EmID 0 and a
                    // first item with EmID 12 makes the query look up 12.
                    EmID = (int)FieldItems.First().EmID;
                }


                if (EmID > 0)
                {
                    // Query text depends on the configured database type; only SQL Server style
                    // and MySQL are handled.
                    if (AppCommon.DataBaseType == Elvavo.RxControls.Data.Entity.DataBaseTypes.SQL)
                    {
                        dac.CommandText = $"SELECT TOP 1 * FROM [System].[EntityFieldMaster] WHERE EmID = '{EmID}'";
                    }
                    else if (AppCommon.DataBaseType == Elvavo.RxControls.Data.Entity.DataBaseTypes.MySQL)
                    {
                        dac.CommandText = $"SELECT * FROM `system`.`EntityFieldMaster` WHERE EmID = '{EmID}' LIMIT 1";
                    }

                    var items = await dac.ExecuteModels<EntityFieldMaster>();
                    entityData = items.FirstOrDefault();
                }
                else if (!string.IsNullOrEmpty(EmName))
                {
                    // Single quotes are doubled so the name stays inside the quoted literal, e.g.
                    // a'b becomes a''b. The MySQL branch also doubles backslashes.
                    string emName = EmName.Replace("'", "''");

                    if (AppCommon.DataBaseType == Elvavo.RxControls.Data.Entity.DataBaseTypes.SQL)
                    {
                        dac.CommandText = $"SELECT TOP 1 * FROM [System].[EntityFieldMaster] WHERE NAME = '" + emName + "'";
                    }
                    else if (AppCommon.DataBaseType == Elvavo.RxControls.Data.Entity.DataBaseTypes.MySQL)
                    {
                        dac.CommandText = $"SELECT * FROM `system`.`EntityFieldMaster` WHERE NAME = '" + emName.Replace("\\", "\\\\") + "' LIMIT 1";
                    }


                    var items = await dac.ExecuteModels<EntityFieldMaster>();
                    entityData = items.FirstOrDefault();

                }

                // A stored master replaces Master, and its detail rows are read from the database
                // instead of using FieldItems.
                if (entityData != null)
                {
                    entityData.ModelRaiseEvent();
                    Master = entityData;

                    await LoadFieldItems((int)entityData.EmID);
                }
                else
                {
                    // Without a stored master, the supplied rows become an unsaved set. The master
                    // is flagged new so SaveFieldSet inserts it and skips the deletion pass.
                    if (FieldItems?.Count > 0)
                    {
                        Master = new EntityFieldMaster();
                        Master.ModelRaiseEvent();
                        Master.__IsNew = true;
                        Master.EntityModelFullName = ModelFullName;
                        // LastOrDefault keeps only the type name; a null ModelFullName leaves the
                        // model name null.
                        Master.EntityModelName = ModelFullName?.Split('.').LastOrDefault();

                        this.Master = Master;

                        // Supplied rows are renumbered 1..n in list order, ignoring any FieldIndex
                        // they arrived with.
                        int cnt = 0;
                        foreach (var item in FieldItems)
                        {
                            item.ModelRaiseEvent();
                            item.__IsNew = true;
                            item.FieldIndex = ++cnt;
                        }

                        FieldSet_Items = FieldItems;
                    }
                }


                 // Re-render first so the grid sees the new rows, then ask it to recompute its
                 // layout.
                 await InvokeAsync(StateHasChanged);

                grid_fld.UpdateLayout();


            }
            catch (Exception ex)
            {
                // Failures are logged with the current user id. Master and FieldSet_Items keep
                // whatever was assigned before the exception.
                AppCommon.AppendErrorLog(ex, AppDataSvc.UserID);
            }
        }


        /// <summary>
        /// Reads the detail rows ordered by their stored FieldIndex, then renumbers them 1..n to
        /// close gaps, e.g. stored 2, 5, 9 become 1, 2, 3.
        /// </summary>
        private async Task LoadFieldItems(int emId)
        {
            BaseDac dac = AppCommon.CreateBaseDac();

            if (AppCommon.DataBaseType == Elvavo.RxControls.Data.Entity.DataBaseTypes.SQL)
            {
                dac.CommandText = $"SELECT * FROM [System].[EntityFieldDetail] WHERE EMID = {emId} ORDER BY FieldIndex ASC";
            }
            else if (AppCommon.DataBaseType == Elvavo.RxControls.Data.Entity.DataBaseTypes.MySQL)
            {
                dac.CommandText = $"SELECT * FROM `system`.`EntityFieldDetail` WHERE EMID = {emId} ORDER BY FieldIndex ASC";
            }

            // 필드셋 상세 데이터 로드
            var items = await dac.ExecuteModels<EntityFieldDetail>();
            int cnt = 0;
            foreach (var item in items)
            {
                item.ModelRaiseEvent(false);
                item.FieldIndex = ++cnt;
            }

            FieldSet_Items = items;



        }


        /// <summary>
        /// Builds four grid columns. DisplayContent strings are markup templates that refer to the
        /// current row as Model, for example to show change icons driven by the __IsUpdate, __IsNew
        /// and __IsRemove flags.
        /// </summary>
        public void InitFieldSet()
        {

            FieldSet_Columns = new List<EntityFieldDetail>()
            {
               new EntityFieldDetail ()
                    {
                        // First column shows FieldIndex as the row number.
                        FieldName = "FieldIndex",
                        Gc_Align="Center",
                        Gc_Type="Text",
                        ColumnName="No",
                        Gc_Width = 50
                    }

                   , new EntityFieldDetail ()
                    {
                        FieldName = "FieldName",
                        Gc_Type="Text",
                        ColumnName="엔티티필드",
                        Gc_Width = 300,
                        DisplayContent= @"<span class='text-gray-800'>@Model.FieldName<span>
                                           <br/>
                                           <div class='d-flex separator-dot'>
                                               <span class='text-primary'>@Model.ColumnName</span>
                                               @if(Model.DisplayColumnName != null &&  Model.DisplayColumnName != """" && Model.DisplayColumnName != Model.ColumnName)
                                               {
                                                    <span class='text-muted'>@Model.DisplayColumnName</span>
                                               }
                                           </div>
                                          "
                    }


                   , new EntityFieldDetail ()
                    {
                        FieldName = "Remark",
                        Gc_Type="Text",
                        ColumnName="필드명",
                        Gc_MinWidth = 100,
                        Flex = "Fill",
                        DisplayContent= @"
                                        <div class=""d-flex gap-3 w-fs-11"">
                                            <span class=""bg-gray-600 text-light px-2 rounded-2 d-none"">@Model.FieldType</span>

                                            @if(Model.Gc_Fix == true){
                                                <span class=""bg-gray-600 text-light px-2 rounded-2"">틀고정</span>
                                            }

                                            @if(Model.Gc_Hide == true) {
                                                <span class=""bg-gray-600 text-light px-2 rounded-2"">숨김</span>
                                            }
                                        </div>
                                        "
                    }



                   , new EntityFieldDetail ()
                    {
                        FieldName = "__IsUpdate",

                        Gc_Type="Text",
                        ColumnName=" ",
                        Gc_Align="Center",
                        Gc_Width = 50 ,

                       DisplayContent= @"<div>
                                               @if(Model.__IsUpdate) {
                                                    <span class='text-primary'><i class='text-primary fa-sharp-duotone fa-solid fa-pen'></i></span>
                                               }

                                               @if(Model.__IsNew) {
                                                    <span class='text-success'><i class='text-success fa-sharp-duotone fa-solid fa-square-plus'></i></span>
                                               }

                                               @if(Model.__IsRemove) {
                                                    <span class='text-danger'><i class='text-danger fa-sharp-duotone fa-solid fa-trash'></i></span>
                                               }
                                        </div>"
                    }






            };
        }


        /// <summary>
        /// Saves in a fixed order: master first so its EmID exists for the detail rows, then
        /// deletions, then inserts and updates, then a full reload. Errors go only to the console
        /// and skip the reload.
        /// </summary>
        public async Task SaveFieldSet()
        {
            try
            {

                var dac = AppCommon.CreateBaseDac();
                // Captured before the save because the saved master replaces Master, and the
                // deletion step depends on the original state.
                bool is_new = Master.__IsNew;

                var master_db = new EntityRepository<EntityFieldMaster>();
                var detail_db = new EntityRepository<EntityFieldDetail>();

                var db_master_item = await master_db.OnlyEntityInsertOrUpdate(Master, dac);
                
                Master = db_master_item;


                // A new master has no stored detail rows, so deletions only run for an existing
                // one.
                if (!is_new)
                {
                    foreach (var item in FieldSet_Items.Where(x => x.__IsRemove).ToList())
                    {
                        detail_db.OnlyEntityDelete(item, dac);
                    }
                }





                int cnt = 0;
                // Surviving rows are renumbered in their current order, e.g. indexes 1, 3, 4 after
                // removing 2 become 1, 2, 3. Each row gets the saved master's EmID, but only rows
                // flagged new or updated are written.
                foreach (var item in FieldSet_Items.Where(x => x.__IsRemove == false).OrderBy(x => x.FieldIndex))
                {
                    item.EmID = Master.EmID;
                    item.FieldIndex = ++cnt;

                    if (item.__IsNew || item.__IsUpdate)
                    {
                        await detail_db.OnlyEntityInsertOrUpdate(item, dac);
                    }

                }

                // Keeping the saved id makes the following LoadFieldSet fetch this master by id.
                EmID = (int)db_master_item.EmID;







                await LoadFieldSet();
            }
            catch(Exception ex)
            {
                Console.WriteLine("SaveFieldSet " + ex.Message + " " + ex.StackTrace);
            }


        }


        /// <summary>
        /// Clears the field-name check messages for the newly selected row. A row that is still
        /// unsaved has its model property looked up right away. The lookup's return value is not
        /// used here.
        /// </summary>
        private void OnSelectedItem(object obj)
        {
            SelectedItem = obj as EntityFieldDetail;
            _showFieldNameError = false;
            _showFieldNameSuccess = false;
            if (this.SelectedItem.__IsNew)
            {
                this.FindEntityProperty();
            }
        }
        /// <summary>
        /// These two flags drive the field-name check message shown for the selected row;
        /// FindEntityProperty sets exactly one of them.
        /// </summary>
        private bool _showFieldNameError = false;
        private bool _showFieldNameSuccess = false;
        /// <summary>
        /// Inputs for adding a custom option; AddCustomOption clears both after adding.
        /// </summary>
        private string _newOptionKey;
        private string _newOptionValue;

        /// <summary>
        /// Shared refresh for the option handlers: re-render, then relayout the grid if it exists.
        /// </summary>
        private void OnValueChanged()
        {
            StateHasChanged();
            grid_fld?.UpdateLayout();
        }

        /// <summary>
        /// Moves the dragged row to its new position by shifting the rows in between, assuming
        /// FieldIndex equals grid position plus one. For a drag down from 1 to 3 (zero-based), the
        /// dragged row gets 4, and rows with index 3 and 4 drop to 2 and 3. For a drag up from 3 to
        /// 1, the dragged row gets 2, and rows 2 and 3 become 3 and 4.
        /// </summary>
        private async Task OnRowDraged(RowDragedEvent evt)
        {
            // 드래그로 이동된 행 찾기
            await Task.Delay(0);

            var draggedItem = evt.RowData;
            var draggedField = draggedItem as EntityFieldDetail;

            // A drag event whose row is not an EntityFieldDetail changes nothing.
            if (draggedField != null)
            {
                // 드래그된 아이템의 FieldIndex를 새로운 위치로 설정
                draggedField.FieldIndex = evt.NewIndex + 1; // 1부터 시작

                // 다른 아이템들의 FieldIndex도 재조정
                foreach (var field in FieldSet_Items)
                {
                    if (evt.OldIndex < evt.NewIndex) // 아래로 드래그한 경우
                    {
                        if (field.FieldIndex > evt.OldIndex + 1 && field.FieldIndex <= evt.NewIndex + 1 && field != draggedField)
                        {

                            field.FieldIndex--;
                        }
                    }
                    else // 위로 드래그한 경우
                    {
                        if (field.FieldIndex >= evt.NewIndex + 1 && field.FieldIndex < evt.OldIndex + 1 && field != draggedField)
                        {
                            field.FieldIndex++;
                        }
                    }
                }

                grid_fld?.UpdateLayout();

            }
        }

        // 마스터 옵션 변경
        private void OnMasterOptionChanged(string key, string value)
        {
            // Without a master there is nowhere to store master options.
            if (Master == null) return;

            // A missing dictionary is created; assigning it back makes the property hold it either
            // way.
            var options = Master.OptionData ?? new Dictionary<string, string>();

            // The indexer adds a new key or overwrites the value of an existing one.
            options[key] = value;

            Master.OptionData = options;

            OnValueChanged();
        }
        // 개별 옵션 변경
        private void OnOptionChanged(string key, string value)
        {
            // Option edits apply only to the selected row.
            if (SelectedItem == null) return;


            var options = SelectedItem.OptionData ?? new Dictionary<string, string>();

            options[key] = value;

            SelectedItem.OptionData = options;

            OnValueChanged();
        }

        // 사용자 정의 옵션 추가
        private void AddCustomOption()
        {
            // A blank key is ignored, and a missing value is stored as an empty string.
            if (string.IsNullOrWhiteSpace(_newOptionKey)) return;

            OnOptionChanged(_newOptionKey, _newOptionValue ?? "");

            _newOptionKey = "";
            _newOptionValue = "";
        }
        // 옵션 삭제
        private void RemoveOption(string key)
        {
            // Nothing to remove when no row is selected or it has no options.
            if (SelectedItem?.OptionData == null) return;

            var dic = SelectedItem.OptionData;
            if (dic.ContainsKey(key))
            {
                dic.Remove(key);
                SelectedItem.OptionData = dic; 

                OnValueChanged(); 
            }
        }

        // 새 필드 추가
        private async Task AddNewField()
        {
            // FieldIndex is the list count plus one, e.g. 5 rows give index 6. Rows marked for
            // removal are counted too.
            if (FieldSet_Items == null) return;

            var newField = new EntityFieldDetail
            {
                EmID = Master.EmID,
                FieldIndex = FieldSet_Items.Count + 1,
                FieldName = "NewField",
                ColumnName = "새 필드",
                DisplayColumnName = "새 필드",
                FieldType = "",
                Gc_Type = "Text",
                Gc_Align = "Left",
                Gc_Width = 100,
                OptionData = new Dictionary<string, string>()
            };

            // The new flag makes SaveFieldSet insert the row and lets RemoveField drop it from the
            // list outright.
            newField.__IsNew = true;
            newField.ModelRaiseEvent();

            FieldSet_Items.Add(newField);

            SelectedItem = newField;

            // UI 갱신
            await InvokeAsync(() =>
            {
                grid_fld?.UpdateLayout();
                StateHasChanged();
            }); 
        }

        // 필드 삭제
        private async Task RemoveField()
        {
            // Removal needs both a loaded list and a selected row.
            if (FieldSet_Items == null) return;
            if (SelectedItem == null) return;

            // Unsaved rows leave the list immediately. Stored rows only toggle __IsRemove, so a
            // second press undoes it, and the actual delete happens in SaveFieldSet.
            if (this.SelectedItem.__IsNew)
            {
                FieldSet_Items.Remove(this.SelectedItem);

                await InvokeAsync(() =>
                {
                    grid_fld?.UpdateLayout();
                    StateHasChanged();
                }); 
            }
            else
            {
                this.SelectedItem.__IsRemove = !SelectedItem.__IsRemove;

                await InvokeAsync(() =>
                {
                    grid_fld?.UpdateLayout();
                    StateHasChanged();
                }); 
            }


        }


        /// <summary>
        /// Resolves the model type from the master's full name and looks up the property named by
        /// the row's FieldName. On a match FieldType becomes the property's full type name, e.g.
        /// System.Int32, and an empty ColumnName is filled from the property's display name. On a
        /// miss FieldType is cleared and the error flag is set. An unknown type returns false
        /// without touching the flags.
        /// </summary>
        private bool FindEntityProperty()
        {
            var selectedItem = this.SelectedItem;
            if (selectedItem == null) return false;

            var modelFullName = this.Master.EntityModelFullName ?? "";
            var type = FindType(modelFullName);

            if (type == null)
            {
                return false; // 타입을 찾을 수 없는 경우
            }

            var prop = type.GetProp(selectedItem.FieldName);
            if (prop != null)
            {
                var typeName = prop.PropertyType.FullName;
                selectedItem.FieldType = typeName;

                if (selectedItem.ColumnName.IsNullOrEmpty())
                {
                    selectedItem.ColumnName = GetDisplayName(prop);
                }

                _showFieldNameError = false;
                _showFieldNameSuccess = true;
                return true;
            }
            else
            {
                selectedItem.FieldType = string.Empty;

                _showFieldNameError = true;
                _showFieldNameSuccess = false;
                return false;
            }
        }


        /// <summary>
        /// Scans every non-dynamic loaded assembly and returns the first type whose full name
        /// matches. Any exception during the scan, such as a type load failure, yields null.
        /// </summary>
        private Type? FindType(string fullName)
        {
            try
            {
                return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.IsDynamic == false)
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.FullName.Equals(fullName));
            }
            catch (Exception)
            {
                return null;
            }
        }



        /// <summary>
        /// Returns the DisplayName of the first DisplayNameAttribute found, including inherited
        /// ones because of the true argument, or an empty string when there is none.
        /// </summary>
        public string GetDisplayName(System.Reflection.PropertyInfo prop)
        {
            var display = string.Empty;
            var attributes = prop.GetCustomAttributes(true);
            foreach (var attribute in attributes)
            {
                if (attribute is System.ComponentModel.DisplayNameAttribute attr)
                {
                    display = attr.DisplayName;
                    break;
                }
            }

            return display;
        }


        /// <summary>
        /// Choices for the editor's dropdowns: Value is stored on the row and Label is shown.
        /// </summary>
        public List<RwCommonItemOption> FieldAlign { get; set; } =
        [
            new RwCommonItemOption(){ Label = "왼쪽", Value = "Left"},
                new RwCommonItemOption(){ Label = "가운데", Value = "Center"},
                new RwCommonItemOption(){ Label = "오른쪽", Value = "Right"},
        ];

        public List<RwCommonItemOption> SumTyps { get; set; } =
        [
            new RwCommonItemOption(){ Label = "None", Value = "None"},
                new RwCommonItemOption(){ Label = "Sum", Value = "Sum"},
        ];

        /// <summary>
        /// Values match the Gc_Type strings used by the columns and new rows, such as Text.
        /// </summary>
        public List<RwCommonItemOption> ColumnTypes { get; set; } =
        [
            new RwCommonItemOption(){ Label = "텍스트", Value = "Text"},
                new RwCommonItemOption(){ Label = "날짜", Value = "DateTime"},
                new RwCommonItemOption(){ Label = "숫자", Value = "Decimal"},
        ];

        /// <summary>
        /// The empty value stands for the default flex behaviour; Fill matches the Remark column's
        /// Flex setting.
        /// </summary>
        public List<RwCommonItemOption> FlexTypes { get; set; } =
        [
            new RwCommonItemOption(){ Label = "기본", Value=""},
                new RwCommonItemOption(){ Label = "Fill", Value = "Fill"},
        ];
    }
}
