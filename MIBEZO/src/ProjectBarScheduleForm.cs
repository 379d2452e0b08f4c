/*
 * Shows a briefly invisible one-pixel form that closes itself and opens or focuses the quantities
 * window on its schedule tab.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// 隐藏的过渡窗体：加载后立即关闭，并打开（或聚焦）数量表的排程页。
    /// </summary>
    public sealed class ProjectBarScheduleForm : Form
    {
        public ProjectBarScheduleForm()
        {
            Opacity = 0;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            Size = new Size(1, 1);
            Load += (s, e) =>
            {
                // Owner is read before closing so the target window is kept.
                Form owner = Owner;
                // BeginInvoke runs this after the Load handler returns.
                BeginInvoke(new MethodInvoker(() =>
                {
                    Close();
                    // With no owner, the main form is used if one is found.
                    ProjectQuantitiesForm.ShowOrFocus(owner ?? MainForm.TryGetMainForm(), ProjectQuantitiesInitialTab.Schedule);
                }));
            };
        }
    }
}
