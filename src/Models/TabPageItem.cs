/*
 * Represents one open tab, holding its page, metadata and menu references, and releases them
 * through an async dispose pattern. DisposeAsync guards against repeat calls with a flag and
 * delegates the actual cleanup to an overridable core method.
 */
using System;
using System.Threading.Tasks;

namespace JalveTec.Models
{
    public class TabPageItem : IAsyncDisposable
    {
        /// <summary>
        /// Each instance generates a fresh short id when constructed.
        /// </summary>
        public string ID { get; set; } = shortid.ShortId.Generate();
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Type { get; set; }
        public bool IsActive { get; set; }
        public bool IsPage { get; set; }
        public JalveTec.Common.ComponentMetadata MetaData { get; set; }
        public string Key { get; set; }
        public RxMES.Core.Model.Base.ProgramMenuV2 MenuItem { get; set; }
        public RxComponents.BasePage TabBasePage { get; set; }
        public MenuModel MenuViewItem { get; set; }
        public int OrderIndex { get; set; }
        public bool IsRemoveAnimating { get; set; }

        public string Url { get; set; }

        private bool disposed = false;

        public async ValueTask DisposeAsync()
        {
            // A second call returns at once.
            if (disposed) return;

            await DisposeAsyncCore();

            // The flag is set only after the core cleanup finishes, so if it throws, a later call
            // runs the cleanup again.
            disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual so derived tabs can release extra resources; nulling the references afterwards
        /// lets the page and metadata be collected even if the tab item itself stays reachable.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            // BasePage 정리
            if (TabBasePage is IAsyncDisposable asyncDisposableBasePage)
            {
                await asyncDisposableBasePage.DisposeAsync();
            }
            else if (TabBasePage is IDisposable disposableBasePage)
            {
                disposableBasePage.Dispose();
            }
            TabBasePage = null;

            // MetaData 정리 (ComponentParameters 포함)
            if (MetaData is IDisposable metaDataDisposable)
            {
                metaDataDisposable.Dispose();
            }
            else
            {
                // Without a Dispose to call, the parameter dictionary is emptied directly instead.
                MetaData?.ComponentParameters?.Clear();
            }
            MetaData = null;

            // RxMES Core 모델 정리
            MenuItem = null;
        }
    }
}
