using System;
using System.Windows.Forms;

using norlania.lib.math;

using melvania.lib.RSParm;
using melvania.lib.Gen;
using melvania.lib.Winc;
using melvania.lib.Interfaces;

namespace melvania.SdkEx.Processing
{
    /// <summary>
    /// Работа с дочерними контролами
    /// </summary>
    public class CtrlFinder
    {
        /// <summary>
        /// Делегат для поиска / создания контрола указанного типа дочернего
        /// </summary>
        /// <param name="c">Parent control</param>
        /// <param name="tp">Child control type</param>
        /// <returns></returns>
        public delegate Control GCC(Control c, Type tp);


        /// <summary>
        /// Like GCC, but passes toolbar, options and background flags to the created control.
        /// </summary>
        public delegate Control GCCEx(Control c, Type tp, ToolStripPanel r, bool bAddToolbar, bool bAddOptions, bool bAddBg);

        /// <summary>
        /// Поиск / создание дочернего контрола типа tp 
        /// </summary>
        /// <param name="ctrl">Родительский контрол</param>
        /// <param name="tp">Тип дочернего контрола. Конструктор не используется, пользоватьтесь Dock</param>
        /// <returns></returns>
        public static Control GetChildControl(Control ctrl, Type tp)
        {
            // The existing child of this exact type is reused, so repeated calls never add
            // duplicates.
            Control ret = FindChildControl(ctrl, tp);
            if (ret != null) return ret;

            Control cc = null;
            // tp needs a public parameterless constructor. Setup goes through SyncUp and Dock, not
            // constructor arguments.
            cc = (Control)Activator.CreateInstance(tp);
            if(cc != null)
            {
                // The control is synced with preferences before it is added to the parent.
                if (cc is ISyncParamsEx)
                    ((ISyncParamsEx)cc).SyncUp((IVParams)Preferences.Prefs);
                cc.Dock = DockStyle.Fill;
                ctrl.Controls.Add(cc);
            }
            return cc;
        }

        /// <summary>
        /// Return or create child control (with parametes)
        /// </summary>
        /// <param name="ctrl"></param>parent
        /// <param name="tp"></param>control type to find
        /// <param name="rb"></param>video module toolbar
        /// <param name="bAddToolbar"></param>Add toolbar buttons to this control
        /// <param name="bAddOptions"></param>
        /// <param name="bAddBg"></param>
        /// <returns>Child control</returns>
        public static Control GetChildControlEx(Control ctrl, Type tp, ToolStripPanel rb,  
            bool bAddToolbar, bool bAddOptions, bool bAddBg)
        {
            Control ret = FindChildControl(ctrl, tp);
            if (ret != null) return ret;

            Type t = tp;
            // tp needs a constructor taking (ToolStripPanel, bool, bool, bool) in this order, or
            // CreateInstance throws.
            Control cc = (Control)Activator.CreateInstance(t, new object[] { rb, bAddToolbar, bAddOptions, bAddBg });

            cc.Dock = DockStyle.Fill;
            ctrl.Controls.Add(cc);
            return cc;
        }

        /// <summary>
        /// Поиск дочернего контрола
        /// </summary>
        /// <param name="ctrl">Родительский контрол</param>
        /// <param name="tp">Тип дочернего контрола</param>
        /// <returns></returns>
        public static Control FindChildControl(Control ctrl, Type tp)
        {
            // Only direct children are searched, and matching is by exact type, so subclasses of
            // tp are not found.
            foreach (Control c in ctrl.Controls)
                if (c.GetType() == tp)
                    return c;
            return null;
        }
    }
}
