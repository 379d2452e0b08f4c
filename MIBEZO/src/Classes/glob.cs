/*
 * Holds three static doubles shared across the whole program; nothing here sets them, so each
 * reads 0.0 until some code assigns it.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using ETABSv1;
using Tao.OpenGl;
using CsvHelper;
using System.Security.AccessControl;
using Newtonsoft.Json;
using ShadowEngine;
using Clipper2Lib;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using static MIBEZO.MainForm;
using System.Windows.Forms.VisualStyles;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Interop;


namespace MIBEZO.Classes
{
    public class glob
    {
        public static double L_unit;
        public static double Point_Unit;
        public static double amstolerance;
    }
}
