/*
 * Contains the setup program's entry point and its shared pieces. Main either runs a silent
 * uninstall and returns that result as the exit code, or runs the uninstall window as the main
 * window. Product holds names, registry paths and folder names, and reads the previous install's
 * path and version from the current user's registry hive. Localization maps text keys to Kurdish,
 * Arabic or English through the static Lang setting. Theme builds frozen brushes and styled
 * controls for the windows. Lang is static, so changing it affects every later Translate and Flow
 * call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;

namespace ElraVan.Setup
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // The process ends when the window passed to Run closes.
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            app.DispatcherUnhandledException += (s, e) =>
            {
                // Marking the exception handled keeps the dispatcher and the window running after
                // the message box, instead of terminating the process.
                e.Handled = true;
                MessageBox.Show(e.Exception.Message, "ElraVan", MessageBoxButton.OK, MessageBoxImage.Error);
            };

            // Flag matches only the exact form "/name", ignoring case. Forms such as "-silent" or
            // "/silent:1" are not recognised. The deletedata flag is read here only for the silent
            // path.
            bool Flag(string n) { foreach (var a in args) if (a.Equals("/" + n, StringComparison.OrdinalIgnoreCase)) return true; return false; }
            // /silent: uninstall without any UI
            if (Flag("silent")) return UninstallWindow.Silent(Flag("deletedata"));

            // Run blocks until shutdown and returns the application's exit code.
            return app.Run(new UninstallWindow());
        }
    }

    /// <summary>Brand constants shared by setup and uninstall.</summary>
    static class Product
    {
        public const string Name = "ElraVan Supermarket and Market";
        public const string ShortName = "ElraVan Supermarket";
        public const string Publisher = "ElraVan";                 // process name
        /// <summary>
        /// DefaultRoot is only a constant here. The path actually used for a previous install comes
        /// from InstalledRoot.
        /// </summary>
        public const string DefaultRoot = @"C:\ElraVan Supermarket and Market";
        /// <summary>
        /// UninstallKey is relative to a registry hive; the hive is chosen by the code that opens
        /// it.
        /// </summary>
        public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ElraVanSupermarket";
        /// <summary>
        /// AppKey is the key under the current user's hive where InstallPath and Version are read.
        /// </summary>
        public const string AppKey = @"Software\ElraVan\Supermarket";

        public static string Version
        {
            get
            {
                var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return v.Major + "." + v.Minor + "." + v.Build;
            }
        }

        /// <summary>
        /// The shortcut path is in the current user's desktop folder, not the common desktop.
        /// </summary>
        public static string DesktopLink => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ElraVan Supermarket.lnk");
        /// <summary>
        /// The shortcut folder is a Publisher-named subfolder of the current user's Start menu
        /// Programs folder.
        /// </summary>
        public static string StartMenuDir => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), Publisher);

        /// <summary>Where a previous install lives (registry), or null.</summary>
        public static string InstalledRoot()
        {
            try
            {
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(AppKey))
                {
                    string p = k?.GetValue("InstallPath") as string;
                    // A path is returned only if it is non-empty and the directory still exists. A
                    // stale registry entry for a deleted folder therefore reads as no install.
                    if (!string.IsNullOrEmpty(p) && System.IO.Directory.Exists(p)) return p;
                }
            }
            catch { }
            return null;
        }

        public static string InstalledVersion()
        {
            // Returns the stored Version string, or null if the key or value is missing, the value
            // is not a string, or reading fails. Unlike InstalledRoot, this does not check that
            // the folder exists.
            try { using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(AppKey)) return k?.GetValue("Version") as string; }
            catch { return null; }
        }

        /// <summary>Processes of the app that run from the given install folder.</summary>
        public static System.Collections.Generic.List<System.Diagnostics.Process> Running(string root)
        {
            var list = new System.Collections.Generic.List<System.Diagnostics.Process>();
            // Processes are first found by executable name (Publisher), then kept only if their
            // main module path begins with root.
            foreach (var p in System.Diagnostics.Process.GetProcessesByName(Publisher))
                try { if (p.MainModule.FileName.StartsWith(root, StringComparison.OrdinalIgnoreCase)) list.Add(p); }
                catch { list.Add(p); }   // access denied but likely ours
            // The caller receives the Process objects as returned by GetProcessesByName.
            return list;
        }

        /// <summary>
        /// These six subfolder names are the same ones listed to the user in the "folders_hint"
        /// text.
        /// </summary>
        public static readonly string[] Folders = { "App", "Data", "Backups", "Reports", "Assets", "Logs" };
    }

    #region UI helpers

    /// <summary>Translated text in three languages: Kurdish, Arabic, English.</summary>
    static class Localization
    {
        /// <summary>
        /// Only "ar" and "en" are recognised. Any other value, including the default, selects
        /// Kurdish in Translate and right-to-left in Flow.
        /// </summary>
        public static string Lang = "ku";   // default Kurdish

        public static string Translate(string k, params object[] a)
        {
            string[] v;
            // An unknown key is returned unchanged, so a missing translation shows its key instead
            // of failing.
            if (!D.TryGetValue(k, out v)) return k;
            // The index follows the array order in D: 0 for Kurdish, 1 for Arabic, 2 for English.
            string s = Lang == "ar" ? v[1] : (Lang == "en" ? v[2] : v[0]);
            // string.Format runs only when arguments are passed. For example,
            // Translate("upgrade_from", "1.2.0", "1.3.0") with Lang "en" gives "Update: v1.2.0  →
            // v1.3.0".
            return a.Length == 0 ? s : string.Format(s, a);
        }

        /// <summary>Direction follows the selected language: RTL for Kurdish/Arabic, LTR for English.</summary>
        public static FlowDirection Flow =>
            Lang == "en" ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;

        /// <summary>
        /// Every entry needs three elements, because Translate indexes up to position 2.
        /// Placeholders such as {0} must match the arguments callers pass.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, string[]> D = new System.Collections.Generic.Dictionary<string, string[]>
        {
            // { "kurdish", "arabic", "english" }
            ["title"] = new[] { "دامەزراندنی ElraVan", "تثبيت ElraVan", "ElraVan Setup" },
            ["welcome"] = new[] { "بەخێربێیت بۆ ElraVan", "مرحباً بك في ElraVan", "Welcome to ElraVan" },
            ["welcome_text"] = new[] { "سیستەمی تەواوی ئۆفلاین بۆ سوپەرمارکێت و مارکێت: فرۆشتن، کۆگا، کڕین، قەرز، قاسە، ڕاپۆرت و Backup.\nهەموو داتاکانت تەنها لەسەر ئەم کۆمپیوتەرە دەمێنن.", "نظام متكامل بدون إنترنت للسوبرماركت: البيع، المخزون، المشتريات، الديون، الصندوق، التقارير والنسخ الاحتياطي.\nكل بياناتك تبقى على هذا الجهاز فقط.", "A complete offline system for supermarkets and markets: sales, stock, purchases, debts, cash, reports and backups.\nAll your data stays on this computer only." },
            ["upgrade_from"] = new[] { "نوێکردنەوە: v{0}  ←  v{1}", "تحديث: v{0}  ←  v{1}", "Update: v{0}  →  v{1}" },
            ["upgrade"] = new[] { "وەشانێکی پێشوو دۆزرایەوە. نوێ دەکرێتەوە و هەموو داتاکانت دەپارێزرێن.", "تم العثور على إصدار سابق. سيتم التحديث مع الحفاظ على بياناتك.", "A previous installation was found. It will be updated and all your data is kept." },
            ["language"] = new[] { "زمان", "اللغة", "Language" },
            ["options"] = new[] { "شوێنی دامەزراندن", "مكان التثبيت", "Install location" },
            ["folder"] = new[] { "فۆلدەری بەرنامە و داتا", "مجلد البرنامج والبيانات", "Program and data folder" },
            ["folders_hint"] = new[] { "ئەم فۆلدەرانە دروست دەکرێن: App, Data, Backups, Reports, Assets, Logs", "سيتم إنشاء المجلدات: App, Data, Backups, Reports, Assets, Logs", "These folders are created: App, Data, Backups, Reports, Assets, Logs" },
            ["desktop"] = new[] { "کورتەڕێ لەسەر دێسکتۆپ", "اختصار على سطح المكتب", "Desktop shortcut" },
            ["startmenu"] = new[] { "کورتەڕێ لە Start Menu", "اختصار في قائمة ابدأ", "Start menu shortcut" },
            ["license_found"] = new[] { "فایلی مۆڵەت دۆزرایەوە و دادەنرێت: {0}", "تم العثور على ملف الترخيص وسيتم تثبيته: {0}", "License file found and will be installed: {0}" },
            ["license_none"] = new[] { "بەبێ کلیل ٧ ڕۆژ بە خۆڕایی تاقی دەکەیتەوە؛ دواتر کلیلی مۆڵەت داوا دەکرێت (کۆدی ئامێر نیشان دەدرێت).", "يمكنك التجربة مجاناً ٧ أيام بدون مفتاح، بعدها يُطلب الترخيص (يظهر رمز الجهاز).", "You can try it free for 7 days without a key; after that a license key is requested (the machine code is shown)." },
            ["space"] = new[] { "شوێنی پێویست: نزیکەی {0} MB", "المساحة المطلوبة: حوالي {0} MB", "Required space: about {0} MB" },
            ["install"] = new[] { "دامەزراندن", "تثبيت", "Install" },
            ["next"] = new[] { "دواتر", "التالي", "Next" },
            ["back"] = new[] { "گەڕانەوە", "رجوع", "Back" },
            ["cancel"] = new[] { "پاشگەزبوونەوە", "إلغاء", "Cancel" },
            ["browse"] = new[] { "گۆڕین…", "تغيير…", "Browse…" },
            ["installing"] = new[] { "دامەزراندن…", "جارٍ التثبيت…", "Installing…" },
            ["s_backup"] = new[] { "پاراستنی داتای پێشوو…", "حفظ نسخة من البيانات السابقة…", "Backing up existing data…" },
            ["s_files"] = new[] { "کۆپیکردنی فایلەکان…", "نسخ الملفات…", "Copying files…" },
            ["s_shortcuts"] = new[] { "دروستکردنی کورتەڕێکان…", "إنشاء الاختصارات…", "Creating shortcuts…" },
            ["s_done"] = new[] { "تەواو بوو", "اكتمل", "Completed" },
            ["done"] = new[] { "ElraVan بە سەرکەوتوویی دامەزرا", "تم تثبيت ElraVan بنجاح", "ElraVan is installed" },
            ["done_text"] = new[] { "بۆ چالاککردن، ئەم کۆدی ئامێرە بنێرە بۆ ElraVan. هەمان کۆد لە یەکەم کردنەوەی بەرنامەکەش دەردەکەوێت.", "للتفعيل أرسل رمز الجهاز هذا إلى ElraVan. يظهر نفس الرمز عند أول تشغيل للبرنامج.", "To activate, send this machine code to ElraVan. The same code is shown when the program starts for the first time." },
            ["done_licensed"] = new[] { "مۆڵەتەکەش دانرا. ئێستا دەتوانیت بەرنامەکە بکەیتەوە.", "تم تثبيت الترخيص أيضاً. يمكنك تشغيل البرنامج الآن.", "The license was installed too. You can start the program now." },
            ["machine"] = new[] { "کۆدی ئامێر", "رمز الجهاز", "Machine code" },
            ["copy"] = new[] { "کۆپی", "نسخ", "Copy" },
            ["copied"] = new[] { "کۆپی کرا", "تم النسخ", "Copied" },
            ["launch"] = new[] { "ئێستا ElraVan بکەرەوە", "تشغيل ElraVan الآن", "Start ElraVan now" },
            ["finish"] = new[] { "تەواو", "إنهاء", "Finish" },
            ["close_app"] = new[] { "ElraVan کراوەیە. تکایە دایبخە و پاشان «باشە» دابگرە.", "ElraVan يعمل حالياً. أغلقه ثم اضغط موافق.", "ElraVan is running. Close it, then press OK." },
            ["no_access"] = new[] { "ناتوانرێت لەم شوێنەدا بنووسرێت. فۆلدەرێکی تر هەڵبژێرە، یان Setup بە Run as administrator بکەرەوە.", "لا يمكن الكتابة في هذا المكان. اختر مجلداً آخر أو شغّل Setup كمسؤول.", "Cannot write to this location. Choose another folder or run Setup as administrator." },
            ["failed"] = new[] { "دامەزراندن سەرنەکەوت:", "فشل التثبيت:", "Setup failed:" },
            ["cancel_q"] = new[] { "دامەزراندن ڕابگیرێت؟", "إلغاء التثبيت؟", "Cancel setup?" },
            ["no_payload"] = new[] { "ئەم Setup ـە فایلەکانی بەرنامەی تێدا نییە. تکایە Build-All.ps1 بەکاربهێنە.", "ملف التثبيت لا يحتوي على البرنامج. استخدم Build-All.ps1.", "This Setup has no program files inside. Build it with Build-All.ps1." },

            // uninstall
            ["u_title"] = new[] { "لابردنی ElraVan", "إزالة ElraVan", "Uninstall ElraVan" },
            ["u_text"] = new[] { "بەرنامەکە لەم کۆمپیوتەرە لادەبرێت. داتاکانت (فرۆشتن، کاڵا، Backup) بە شێوەی بنەڕەت دەمێننەوە تا دواتر بەکاریان بهێنیتەوە.", "ستتم إزالة البرنامج. تبقى بياناتك (المبيعات، المنتجات، النسخ) افتراضياً لاستخدامها لاحقاً.", "The program will be removed from this computer. Your data (sales, products, backups) is kept by default so you can use it again later." },
            ["u_delete_data"] = new[] { "هەموو داتاکانیشم بسڕەوە (ناگەڕێتەوە!)", "احذف كل بياناتي أيضاً (لا يمكن التراجع!)", "Also delete all my data (cannot be undone!)" },
            ["u_confirm_data"] = new[] { "دڵنیایت؟ هەموو فرۆشتن، کاڵا، کڕیار و Backup ـەکان بە یەکجاری دەسڕدرێنەوە.", "هل أنت متأكد؟ سيتم حذف كل المبيعات والمنتجات والعملاء والنسخ نهائياً.", "Are you sure? All sales, products, customers and backups will be deleted permanently." },
            ["u_remove"] = new[] { "لابردن", "إزالة", "Uninstall" },
            ["u_done"] = new[] { "ElraVan لابرا.", "تمت إزالة ElraVan.", "ElraVan was removed." },
            ["u_kept"] = new[] { "داتاکانت ماونەتەوە لە:\n{0}", "بياناتك محفوظة في:\n{0}", "Your data is kept in:\n{0}" },
        };
    }

    /// <summary>Shared dark theme for the windows.</summary>
    static class Theme
    {
        /// <summary>
        /// Each brush is frozen when created. This makes it read-only and lets one instance be
        /// shared by all windows.
        /// </summary>
        public static readonly Brush Background = B("#080B19");
        public static readonly Brush Panel = B("#11172B");
        public static readonly Brush Line = B("#24304F");
        public static readonly Brush Text = B("#E8ECF7");
        public static readonly Brush Muted = B("#8A93AD");
        public static readonly Brush Accent = B("#2563EB");
        public static readonly Brush Cyan = B("#22D3EE");
        public static readonly Brush Input = B("#0C1224");
        public static readonly Brush Ghost = B("#1B2440");
        public static readonly Brush Success = B("#10B981");
        public static readonly Brush Failure = B("#F43F5E");
        /// <summary>
        /// An angle of 0 runs the brand gradient left to right, and 90 runs the hero gradient top
        /// to bottom.
        /// </summary>
        public static readonly Brush Brand = Grad("#2563EB", "#7C3AED", 0);
        public static readonly Brush Hero = Grad("#0F1A3D", "#080B19", 90);
        /// <summary>
        /// The font is resolved from the application's embedded Fonts folder, with Segoe UI as the
        /// fallback family.
        /// </summary>
        public static readonly System.Windows.Media.FontFamily Font = new System.Windows.Media.FontFamily(new System.Uri("pack://application:,,,/"), "./Fonts/#NRT Reg, Segoe UI");

        /// <summary>
        /// BrushConverter parses the "#RRGGBB" text. The cast assumes a solid colour string.
        /// </summary>
        static SolidColorBrush B(string h) { var b = (SolidColorBrush)new BrushConverter().ConvertFromString(h); b.Freeze(); return b; }
        static Brush Grad(string a, string z, double angle = 0)
        {
            var b = new LinearGradientBrush((Color)ColorConverter.ConvertFromString(a), (Color)ColorConverter.ConvertFromString(z), angle);
            b.Freeze(); return b;
        }

        /// <summary>
        /// Creates a button whose default template is replaced by a rounded border. Because of
        /// this, the standard hover and pressed visuals disappear, and the triggers below supply
        /// the only state feedback.
        /// </summary>
        public static Button Btn(string text, bool primary)
        {
            var b = new Button
            {
                Content = text,
                Padding = new Thickness(22, 9, 22, 9),
                MinWidth = 110,
                Cursor = System.Windows.Input.Cursors.Hand,
                Foreground = Brushes.White,
                FontSize = 14
            };
            // rounded template
            var border = new FrameworkElementFactory(typeof(Border), "bd");
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(10));
            // The border's background is set directly, not template-bound. Setting Background on
            // the returned button later has no visible effect; only the primary flag chooses Brand
            // or Ghost.
            border.SetValue(Border.BackgroundProperty, primary ? Brand : Ghost);
            // A template binding passes the button's own Padding (22,9,22,9 by default) through to
            // the border, so callers can still change the spacing.
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Button.PaddingProperty));
            var cp = new FrameworkElementFactory(typeof(ContentPresenter));
            cp.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cp.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(cp);
            var t = new ControlTemplate(typeof(Button)) { VisualTree = border };
            var dis = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
            // A disabled button is dimmed to 45% opacity.
            dis.Setters.Add(new Setter(UIElement.OpacityProperty, 0.45));
            t.Triggers.Add(dis);
            var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            // Hovering lowers opacity to 90% as the only hover cue.
            hover.Setters.Add(new Setter(UIElement.OpacityProperty, 0.9));
            t.Triggers.Add(hover);
            b.Template = t;
            return b;
        }

        /// <summary>
        /// Returns a checkbox in the theme's text colour, with vertical spacing.
        /// </summary>
        public static CheckBox Check(string text, bool on)
        {
            return new CheckBox
            {
                Content = text,
                IsChecked = on,
                Foreground = Theme.Text,
                Margin = new Thickness(0, 6, 0, 6),
                FontSize = 14,
                VerticalContentAlignment = VerticalAlignment.Center
            };
        }

        public static TextBlock CreateHeading(string t) => new TextBlock
        {
            Text = t,
            FontSize = 24,
            FontWeight = FontWeights.SemiBold,
            Foreground = Text,
            TextWrapping = TextWrapping.Wrap
        };

        /// <summary>
        /// The top margin defaults to 10, so consecutive paragraphs are spaced apart unless a
        /// caller passes another value.
        /// </summary>
        public static TextBlock CreateParagraph(string t, double top = 10) => new TextBlock
        {
            Text = t,
            Foreground = Muted,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, top, 0, 0),
            FontSize = 14,
            LineHeight = 24
        };

        [DllImport("dwmapi.dll")] static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int s);

        /// <summary>
        /// Loads an image resource from the application's Assets folder by file name. Only the
        /// height is fixed, so the width follows the image's aspect ratio.
        /// </summary>
        public static Image Img(string name, double h)
        {
            var bmp = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/" + name));
            var img = new Image { Source = bmp, Height = h, HorizontalAlignment = HorizontalAlignment.Center };
            RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
            return img;
        }

        /// <summary>
        /// The handler is attached to SourceInitialized because the native window handle exists
        /// only from that point. Dark must be called before the window is shown, or the event has
        /// already fired and nothing happens.
        /// </summary>
        public static void Dark(Window w) => w.SourceInitialized += (s, e) =>
        {
            // Value 1 is sent for attribute 20, with a size of 4 bytes, the size of an int. Both
            // the HRESULT and any exception, such as a missing dwmapi entry point, are ignored, so
            // the window still opens.
            try { int on = 1; DwmSetWindowAttribute(new System.Windows.Interop.WindowInteropHelper(w).Handle, 20, ref on, 4); } catch { }
        };
    }
    #endregion
}
