/*
 * Fills a TreeView with data through one of two loaders and then swaps the loading label for the
 * tree. loadTreeView may be called from any thread. It first re-runs itself on the thread that
 * owns the tree, then on the thread that owns the label. Only after that does it load the tree and
 * change what is visible.
 */
using System.Linq;

using System.Windows.Forms;

namespace SharePointBySql
{
    class TreeViewLoader
    {
        private System.Windows.Forms.TreeView tv;
        private System.Windows.Forms.Label lblLoadingTreeView;

        public TreeViewLoader(System.Windows.Forms.TreeView tv, System.Windows.Forms.Label lblLoadingTreeView)
        {
            this.tv = tv;
            this.lblLoadingTreeView = lblLoadingTreeView;
        }

        public void loadTreeView()
        {
            //for access from other thread.
            if (tv.InvokeRequired)
            {
                // Invoke waits until the re-run call finishes on the owning thread. The return
                // stops the body from running a second time on this thread.
                tv.Invoke(new MethodInvoker(this.loadTreeView));
                return;
            }

            //for access from other thread.
            if (lblLoadingTreeView.InvokeRequired)
            {
                lblLoadingTreeView.Invoke(new MethodInvoker(this.loadTreeView));
                return;
            }

            //----------------------------------------------------
            // TreeViewに格納
            //----------------------------------------------------
            if (Common.sharepointAccess == Common.SharepointAccess.ObjectModel)
            {
                OM_Common.loadTreeView(tv);
            }
            else
            {
                // Any access mode other than ObjectModel falls through to this loader.
                WS_Common.loadTreeView(tv);
            }

            //常態のために、Imageをnullに設定。一旦消す
            lblLoadingTreeView.Image = null;
            // The label is hidden only after loading returns, so it stays on screen while the tree
            // is being filled.
            lblLoadingTreeView.Visible = false;
            tv.Visible = true;
        }
    }
}
