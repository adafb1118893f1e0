/*
 * Holds the client's user-facing texts in three languages and returns the one that matches a
 * language code. The field initializer creates one private dictionary, and the static constructor
 * fills it once through the helper A. Each dotted key maps to a three-slot array in the fixed
 * order Kurdish, Arabic, English. Get reads that table, picks the slot from the language code, and
 * returns the key itself when no entry exists, so a gap appears on screen as its raw key instead
 * of failing. Many texts carry composite-format slots such as {0}, which Get returns unfilled for
 * the caller to substitute.
 */
using System.Collections.Generic;

namespace ElraVan.App;

/// <summary>
/// Kurdish / Arabic / English strings for the ElraVan client. Kurdish is the default language:
/// any language other than Arabic or English gets the Kurdish text, and an unknown key is
/// returned as it is.
/// </summary>
public static class Strings
{
    // key → [ku, ar, en]
    private static readonly Dictionary<string, string[]> D = new();

    /// <summary>
    /// Stores one entry under key k as a new array {ku, ar, en}, so index 0 is Kurdish, 1 is Arabic
    /// and 2 is English. Get reads exactly these indexes, so arguments passed in another order
    /// would show the wrong language with no error. A assigns through the indexer rather than
    /// calling Add, so a second call with the same key silently replaces the first and the later
    /// text wins. Keys use the default ordinal, case-sensitive string comparer, so "imp.NEW" and
    /// "imp.new" are two separate entries.
    /// </summary>
    private static void A(string k, string ku, string ar, string en) => D[k] = new[] { ku, ar, en };

    /// <summary>
    /// Resolves a key in three steps: null key, then unknown key, then language choice. For
    /// example, Get("btn.save", "ar") returns the Arabic text and Get("btn.save", "fr") returns the
    /// Kurdish text. Get("btn.savee", "en") returns "btn.savee" unchanged. The static constructor
    /// has finished before the first call can run, so the whole table is filled by then. Slots such
    /// as {0} come back as literal braces; any formatting happens after this call.
    /// </summary>
    public static string Get(string key, string lang)
    {
        // A null key yields an empty string. Dictionary.TryGetValue throws ArgumentNullException
        // on a null key, so this check has to stay ahead of the lookup below.
        if (key == null) return "";
        // An absent key comes back as the key string itself, so a typo or a key used before its
        // entry is added shows up on screen as the dotted key rather than as blank space. Matching
        // is case-sensitive: "lic.expired" misses the "lic.Expired" entry and is returned as
        // "lic.expired".
        if (!D.TryGetValue(key, out var t)) return key;
        // Only the exact lowercase codes "ar" and "en" select slots 1 and 2. Every other value,
        // including null, "ku", "AR" or a regional code such as "en-US", falls to the discard arm
        // and gets Kurdish from slot 0. A caller holding a culture name must reduce it to the bare
        // two-letter lowercase code to get Arabic or English.
        return lang switch { "ar" => t[1], "en" => t[2], _ => t[0] };
    }

    /// <summary>
    /// Returns the dictionary's live key collection rather than a copy, so enumerating it yields
    /// every registered key, including the uppercase-suffix variants that differ from other keys
    /// only by case. A is private and is called only from the static constructor, so no write can
    /// change the dictionary during an enumeration.
    /// </summary>
    public static IEnumerable<string> Keys => D.Keys;

    /// <summary>
    /// Runs once, before the first use of Get or Keys, and after the field initializer has created
    /// the dictionary, so every A call below writes into a non-null table. The prefix sections
    /// (app, nav, role, lic, pos and so on) are only a naming convention, because the dictionary
    /// has no notion of groups. If any call here threw, the type initializer would fail, and every
    /// later use of Strings would throw TypeInitializationException.
    /// </summary>
    static Strings()
    {
        // ---------------- app / common ----------------
        A("app.name", "ElraVan سوپەرمارکێت", "ElraVan سوبرماركت", "ElraVan Supermarket");
        A("app.slogan", "بەڕێوەبردنی زیرەک، گەشەی بەردەوام", "إدارة ذكية، نمو مستمر", "Smart management, continuous growth");
        // A yes/no question with no slots, so Get's result can be shown as it stands. Like most
        // entries, each of the three texts is complete on its own, and none is built from pieces
        // of another entry.
        A("app.exit_confirm", "دەتەوێت لە بەرنامەکە دەربچیت؟", "هل تريد الخروج من البرنامج؟", "Exit ElraVan?");
        A("dlg.error", "هەڵە", "خطأ", "Error");
        A("dlg.confirm", "دڵنیاکردنەوە", "تأكيد", "Confirm");
        A("msg.saved", "پاشەکەوت کرا", "تم الحفظ", "Saved");
        A("msg.deleted", "سڕایەوە", "تم الحذف", "Deleted");
        A("msg.exported", "فایلەکە دروست کرا", "تم إنشاء الملف", "File exported");
        // Generic button captions live under "btn.". Several other entries repeat the same word
        // under their own key, for example pos.hold and pos.clear, so changing a caption here does
        // not change those copies.
        A("btn.ok", "باشە", "موافق", "OK");
        A("btn.yes", "بەڵێ", "نعم", "Yes");
        A("btn.no", "نەخێر", "لا", "No");
        A("btn.save", "پاشەکەوت", "حفظ", "Save");
        A("btn.cancel", "پاشگەزبوونەوە", "إلغاء", "Cancel");
        A("btn.close", "داخستن", "إغلاق", "Close");
        A("btn.add", "زیادکردن", "إضافة", "Add");
        A("btn.edit", "دەستکاری", "تعديل", "Edit");
        A("btn.delete", "سڕینەوە", "حذف", "Delete");
        A("btn.rename", "ناوگۆڕین", "إعادة تسمية", "Rename");
        A("btn.next", "دواتر", "التالي", "Next");
        A("btn.back", "گەڕانەوە", "رجوع", "Back");
        A("btn.exit", "دەرچوون", "خروج", "Exit");
        A("btn.copy", "کۆپی", "نسخ", "Copy");
        A("btn.print", "چاپکردن", "طباعة", "Print");
        A("btn.show", "پیشاندان", "عرض", "Show");
        A("btn.select", "هەڵبژاردن", "اختيار", "Select");
        A("btn.approve", "ڕەزامەندی", "موافقة", "Approve");
        // The Kurdish and Arabic captions keep the spreadsheet format's Latin-script name embedded
        // in right-to-left text, while English puts it last. When editing, keep the Latin word as
        // a separate run so bidirectional layout places it cleanly.
        A("btn.export_excel", "هەناردە بۆ Excel", "تصدير Excel", "Export Excel");

        // ---------------- navigation ----------------
        A("nav.dashboard", "داشبۆرد", "لوحة التحكم", "Dashboard");
        // Navigation labels share the "nav." prefix. The Kurdish and Arabic texts append the Latin
        // abbreviation "(POS)" in parentheses, while English spells the phrase out instead.
        A("nav.pos", "فرۆشتن (POS)", "البيع (POS)", "Point of Sale");
        A("nav.sales", "پسوولەکان", "الفواتير", "Sales history");
        A("nav.products", "کاڵاکان", "المنتجات", "Products");
        A("nav.inventory", "کۆگا", "المخزون", "Inventory");
        A("nav.purchases", "کڕین", "المشتريات", "Purchases");
        A("nav.customers", "کڕیاران", "العملاء", "Customers");
        A("nav.suppliers", "دابینکەران", "الموردون", "Suppliers");
        A("nav.cash", "قاسە و شیفت", "الصندوق والوردية", "Cash & shift");
        A("nav.expenses", "خەرجییەکان", "المصاريف", "Expenses");
        A("nav.reports", "ڕاپۆرتەکان", "التقارير", "Reports");
        A("nav.users", "بەکارهێنەران", "المستخدمون", "Users");
        A("nav.settings", "ڕێکخستنەکان", "الإعدادات", "Settings");
        // The Kurdish text keeps the English words "Backup" and "Restore" in Latin script, and the
        // same mix recurs in the backup, wiz and set entries below. Translating only some of them
        // would make the screens read inconsistently.
        A("nav.backup", "Backup و Restore", "النسخ الاحتياطي", "Backup & restore");
        A("nav.about", "مۆڵەت و دەربارە", "الترخيص وحول", "License & about");
        A("nav.logout", "چوونەدەرەوە", "تسجيل الخروج", "Sign out");

        // ---------------- roles & permissions ----------------
        A("role.OWNER", "CEO · خاوەن", "CEO · المالك", "CEO · Owner");
        // Role keys end in uppercase codes: OWNER, MANAGER, ACCOUNTANT and CASHIER. Lookup is
        // case-sensitive, so a key built from a role value must keep that exact upper case;
        // "role.manager" would come back as itself.
        A("role.MANAGER", "بەڕێوەبەر", "المدير", "Manager");
        A("role.ACCOUNTANT", "ژمێریار", "المحاسب", "Accountant");
        A("role.CASHIER", "قاسەچی", "أمين الصندوق", "Cashier");
        // Permission keys use uppercase codes, some with underscores such as EDIT_PRICE and
        // VIEW_COST. These seventeen perm entries are the only permission names this table can
        // translate; a code without an entry is shown raw.
        A("perm.POS", "فرۆشتن", "البيع", "Selling (POS)");
        A("perm.DISCOUNT", "داشکاندن", "الخصم", "Discounts");
        A("perm.EDIT_PRICE", "گۆڕینی نرخ لە کاتی فرۆشتن", "تغيير السعر عند البيع", "Change price at till");
        A("perm.CREDIT_SALE", "فرۆشتن بە قەرز", "البيع بالآجل", "Credit sales");
        A("perm.RETURNS", "گەڕاندنەوە", "المرتجعات", "Returns");
        A("perm.PRODUCTS", "کاڵاکان", "المنتجات", "Products");
        A("perm.INVENTORY", "کۆگا", "المخزون", "Inventory");
        A("perm.PURCHASES", "کڕین", "المشتريات", "Purchases");
        A("perm.CUSTOMERS", "کڕیاران", "العملاء", "Customers");
        A("perm.SUPPLIERS", "دابینکەران", "الموردون", "Suppliers");
        A("perm.EXPENSES", "خەرجی", "المصاريف", "Expenses");
        A("perm.CASH", "قاسە", "الصندوق", "Cash drawer");
        A("perm.REPORTS", "ڕاپۆرت", "التقارير", "Reports");
        A("perm.VIEW_COST", "بینینی تێچوو و قازانج", "عرض الكلفة والربح", "See cost & profit");
        A("perm.USERS", "بەکارهێنەران", "المستخدمون", "Users");
        A("perm.SETTINGS", "ڕێکخستنەکان", "الإعدادات", "Settings");
        A("perm.BACKUP", "Backup و Restore", "النسخ الاحتياطي", "Backup & restore");
        A("auth.override_title", "ڕەزامەندی بەڕێوەبەر", "موافقة المدير", "Manager approval");
        // One slot, {0}, holds a permission's display text. In Kurdish and Arabic it sits inside
        // «» guillemets and in English inside curly quotes, so the inserted text should arrive
        // bare, without quotes of its own, or it would be double-quoted.
        A("auth.override_note", "ئەم کارە دەسەڵاتی «{0}» پێویستە. بەڕێوەبەر ناو و وشەی نهێنی بنووسێت.", "هذه العملية تحتاج صلاحية «{0}». يرجى إدخال بيانات المدير.", "This action needs the “{0}” permission. A supervisor must sign in.");
        // A single message covers both a wrong password and a supervisor without the needed
        // permission. The text therefore does not tell the user which of the two checks failed.
        A("auth.override_denied", "ڕەزامەندی ڕەتکرایەوە: زانیاری هەڵەیە یان دەسەڵاتی نییە.", "تم الرفض: بيانات خاطئة أو لا توجد صلاحية.", "Denied: wrong credentials or no permission.");

        // ---------------- activation & licensing ----------------
        A("act.title", "چالاککردنی بەرنامە", "تفعيل البرنامج", "Activate ElraVan");
        // The subtitle, like act.send_code below, embeds the app name literally in every language.
        // Renaming the app means editing each of these texts in all three languages, because none
        // of them uses a slot for the name.
        A("act.subtitle", "ئەم کۆمپیوتەرە پێویستی بە کلیلی مۆڵەتی ElraVan هەیە. کلیلەکە ئۆفلاین کار دەکات و تەنها بۆ ئەم ئامێرەیە.", "يحتاج هذا الجهاز إلى مفتاح ترخيص ElraVan. يعمل المفتاح دون إنترنت ولهذا الجهاز فقط.", "This computer needs a ElraVan license key. It works offline and is bound to this machine.");
        A("act.machine_code", "کۆدی ئامێر", "رمز الجهاز", "Machine code");
        A("act.send_code", "ئەم کۆدە بنێرە بۆ ElraVan تا فایلی مۆڵەتی واژۆکراوت بۆ دروست بکەن.", "أرسل هذا الرمز إلى ElraVan للحصول على ملف ترخيص موقّع.", "Send this code to ElraVan to receive a signed license file.");
        A("act.save_code", "پاشەکەوتی کۆد بۆ فایل (USB)", "حفظ الرمز في ملف (USB)", "Save code to file (USB)");
        // The Kurdish and Arabic texts place a left-to-right mark (U+200E) just before ".lic".
        // This keeps the dot attached to the front of the extension inside right-to-left text.
        // Without it, the dot could render on the far side of "lic". English needs no mark.
        A("act.paste_key", "کلیلی مۆڵەت لێرە دابنێ یان فایلی \u200E.lic بکەرەوە", "الصق مفتاح الترخيص هنا أو افتح ملف \u200E.lic", "Paste the license key here or open the .lic file");
        A("act.activate", "چالاککردن", "تفعيل", "Activate");
        A("act.open_file", "کردنەوەی فایلی مۆڵەت", "فتح ملف الترخيص", "Open license file");
        A("act.backup_data", "Backup ی داتا", "نسخ البيانات", "Back up data");
        A("act.copied", "کۆدی ئامێر کۆپی کرا.", "تم نسخ رمز الجهاز.", "Machine code copied.");
        A("act.code_saved", "کۆدەکە لە فایل پاشەکەوت کرا.", "تم حفظ الرمز في ملف.", "Code saved to file.");
        A("act.enter_key", "تکایە کلیلی مۆڵەت دابنێ.", "يرجى إدخال مفتاح الترخيص.", "Please enter the license key.");
        // One slot, {0}, which the English wording shows is the name the program is activated for.
        // Kurdish and Arabic wrap it in «», and English in curly quotes.
        A("act.success", "بەرنامەکە بە سەرکەوتوویی بۆ «{0}» چالاک کرا.", "تم تفعيل البرنامج بنجاح لـ «{0}».", "ElraVan is activated for “{0}”.");
        // The license status keys use PascalCase suffixes: Missing, Corrupt, BadSignature,
        // WrongMachine, Expired, ClockTampered and Valid. This differs from the lowercase suffixes
        // of lic.licensed_to and lic.days_left, so a key built from a status name must keep its
        // exact casing to match.
        A("lic.Missing", "مۆڵەت نییە.", "لا يوجد ترخيص.", "No license installed.");
        A("lic.Corrupt", "کلیلەکە دروست نییە یان تێکچووە.", "المفتاح غير صالح أو تالف.", "The key is invalid or damaged.");
        A("lic.BadSignature", "واژۆی مۆڵەتەکە دروست نییە. تەنها مۆڵەتی فەرمی ElraVan قبوڵ دەکرێت.", "توقيع الترخيص غير صحيح. يُقبل ترخيص ElraVan الرسمي فقط.", "License signature is not valid. Only official ElraVan licenses are accepted.");
        // Unlike the shorter Arabic and English texts, the Kurdish text adds a sentence about
        // changing PCs. The three languages of an entry need not carry the same number of
        // sentences.
        A("lic.WrongMachine", "ئەم مۆڵەتە بۆ کۆمپیوتەرێکی ترە. بۆ گۆڕینی PC، مۆڵەتی نوێ بۆ ئەم ئامێرە داوا بکە.", "هذا الترخيص لجهاز آخر. اطلب ترخيصاً جديداً لهذا الجهاز.", "This license belongs to another computer. Request a new license for this machine.");
        A("lic.Expired", "ماوەی مۆڵەتەکە تەواو بووە. تکایە نوێی بکەرەوە.", "انتهت صلاحية الترخيص. يرجى التجديد.", "The license has expired. Please renew it.");
        A("lic.ClockTampered", "کات و بەرواری کۆمپیوتەر دروست نییە. تکایە ڕاستی بکەرەوە.", "تاريخ ووقت الجهاز غير صحيح. يرجى تصحيحه.", "The computer clock looks wrong. Please correct the date and time.");
        A("lic.Valid", "مۆڵەت دروستە.", "الترخيص صالح.", "License is valid.");
        A("lic.licensed_to", "مۆڵەت بۆ: {0}", "مرخّص لـ: {0}", "Licensed to: {0}");
        // The single slot comes first in Kurdish and English but after the verb in Arabic.
        // Composite formatting lets each language place it freely, and the caller still passes one
        // argument, the day count.
        A("lic.days_left", "{0} ڕۆژ ماوە", "متبقي {0} يوم", "{0} days left");
        // Same day-count slot as lic.days_left, inside a longer notice that names the app
        // literally. Kurdish and Arabic put the number after the verb and English after "in".
        A("lic.expiring_banner", "ئاگاداری: مۆڵەتەکەت {0} ڕۆژی تر تەواو دەبێت. پەیوەندی بە ElraVan بکە بۆ نوێکردنەوە.", "تنبيه: ينتهي الترخيص بعد {0} يوم. تواصل مع ElraVan للتجديد.", "Notice: your license expires in {0} days. Contact ElraVan to renew.");

        // ---------------- setup wizard ----------------
        A("wiz.title", "ڕێکخستنی یەکەمجار", "الإعداد الأولي", "First-time setup");
        // Setup step titles wiz.s0 to wiz.s4 pair with hints wiz.h0 to wiz.h4 by their trailing
        // digit, so step n reads "wiz.s"+n and "wiz.h"+n. Five steps, numbered 0 to 4, have
        // entries. A sixth index would come back as the raw key "wiz.s5".
        A("wiz.s0", "بەخێربێیت", "مرحباً", "Welcome");
        A("wiz.s1", "زانیاری مارکێت", "معلومات المتجر", "Market details");
        A("wiz.s2", "هەژماری خاوەن", "حساب المالك", "Owner account");
        A("wiz.s3", "چاپکەر", "الطابعة", "Printer");
        A("wiz.s4", "قاسە", "الصندوق", "Cash drawer");
        // Hint for step 0, matching wiz.s0 "Welcome". It mentions language, theme and restoring a
        // backup, which wiz.restore_title and wiz.restore_btn below label.
        A("wiz.h0", "زمان و ڕووکار هەڵبژێرە. ئەگەر داتای کۆنت هەیە، دەتوانیت لە Backup بیگەڕێنیتەوە.", "اختر اللغة والمظهر. يمكنك استعادة بيانات سابقة من نسخة احتياطية.", "Choose language and theme. If you have older data you can restore a backup.");
        A("wiz.h1", "ئەم زانیارییانە لە سەر پسوولە و ڕاپۆرتەکان دەردەکەون.", "تظهر هذه المعلومات على الفواتير والتقارير.", "These details appear on receipts and reports.");
        A("wiz.h2", "خاوەن هەموو دەسەڵاتێکی هەیە و دەتوانێت بەکارهێنەری تر دروست بکات.", "المالك لديه كل الصلاحيات ويمكنه إنشاء مستخدمين.", "The owner has full access and can create other users.");
        A("wiz.h3", "چاپکەری پسوولە (تێرمەڵ) و قەبارەی کاغەز هەڵبژێرە.", "اختر طابعة الفواتير الحرارية وحجم الورق.", "Pick the thermal receipt printer and paper size.");
        A("wiz.h4", "بڕی پارەی سەرەتایی ناو قاسە بنووسە بۆ دەستپێکی یەکەم شیفت.", "أدخل المبلغ الافتتاحي في الصندوق لأول وردية.", "Enter the opening cash in the drawer for the first shift.");
        A("wiz.restore_title", "گەڕاندنەوە لە Backup", "الاستعادة من نسخة احتياطية", "Restore from backup");
        A("wiz.restore_hint", "بۆ گواستنەوە لە کۆمپیوتەرێکی ترەوە.", "عند النقل من جهاز آخر.", "When moving from another computer.");
        A("wiz.restore_btn", "هەڵبژاردنی فایل", "اختيار ملف", "Choose file");
        // The Kurdish text writes the minimum length with the Eastern Arabic digit ٤, while Arabic
        // and English use 4. The number is literal text, not a slot, so changing the rule means
        // editing all three here and again in err.password_short.
        A("wiz.owner_note", "وشەی نهێنی لانیکەم ٤ پیت بێت و لە شوێنێکی پارێزراو بینووسە.", "كلمة المرور 4 أحرف على الأقل، احفظها في مكان آمن.", "Password must be at least 4 characters. Keep it somewhere safe.");
        A("wiz.printer_note", "دواتر دەتوانیت لە ڕێکخستنەکان بیگۆڕیت. ئەگەر چاپکەر نییە، پێشبینینی پسوولە دەردەکەوێت.", "يمكن تغييرها لاحقاً من الإعدادات. بدون طابعة ستظهر معاينة الفاتورة.", "You can change this later in Settings. Without a printer a receipt preview is shown.");
        // States that the first shift opens under the owner with the amount from step 4. The text
        // pairs with wiz.h4 and shift.opening_cash, which label the same amount.
        A("wiz.cash_note", "یەکەم شیفت بەم بڕە بە ناوی خاوەن دەکرێتەوە.", "ستُفتح أول وردية بهذا المبلغ باسم المالك.", "The first shift opens with this amount under the owner.");
        // The last wizard message. Its wording says finishing leads to the sign-in screen, whose
        // texts follow under the "login." prefix.
        A("wiz.ready", "هەموو شتێک ئامادەیە! دوای تەواوکردن دەچیتە شاشەی چوونەژوورەوە.", "كل شيء جاهز! بعد الإنهاء ستنتقل لشاشة الدخول.", "All set! After finishing you will go to the sign-in screen.");
        A("wiz.finish", "تەواوکردن", "إنهاء", "Finish");

        // ---------------- login / shift ----------------
        A("login.title", "چوونەژوورەوە", "تسجيل الدخول", "Sign in");
        A("login.welcome", "بەخێربێیتەوە", "مرحباً بعودتك", "Welcome back");
        A("login.hint", "ناوی بەکارهێنەر و وشەی نهێنی بنووسە.", "اكتب اسم المستخدم وكلمة المرور.", "Enter your username and password.");
        A("login.user", "بەکارهێنەر", "المستخدم", "User");
        A("login.username", "ناوی بەکارهێنەر", "اسم المستخدم", "Username");
        A("login.password", "وشەی نهێنی", "كلمة المرور", "Password");
        A("login.sign_in", "چوونەژوورەوە", "دخول", "Sign in");
        // The text names only a wrong password, not a wrong username. The login.too_many entry
        // further down covers repeated failures.
        A("login.failed", "وشەی نهێنی هەڵەیە.", "كلمة المرور خاطئة.", "Wrong password.");
        A("shift.none", "شیفت نەکراوەتەوە", "لا توجد وردية مفتوحة", "No open shift");
        // Two slots, {0} and {1}, joined by an em dash in all three languages, in the same order.
        // The caller passes them in that order whatever the language.
        A("shift.open_since", "شیفت کراوەیە لە {0} — {1}", "الوردية مفتوحة منذ {0} — {1}", "Shift open since {0} — {1}");
        A("shift.open_title", "کردنەوەی شیفت", "فتح وردية", "Open shift");
        // Tells the user a shift must be open before selling. The same rule appears as an error in
        // err.no_shift, so the two texts should stay consistent if it changes.
        A("shift.open_note", "بۆ فرۆشتن پێویستە شیفت بکرێتەوە. پارەی سەرەتایی ناو قاسە بنووسە.", "يجب فتح وردية للبيع. أدخل المبلغ الافتتاحي.", "A shift must be open to sell. Enter the opening cash.");
        A("shift.open_btn", "کردنەوەی شیفت", "فتح الوردية", "Open shift");
        A("shift.opening_cash", "پارەی سەرەتایی قاسە", "المبلغ الافتتاحي", "Opening cash");
        A("shift.close", "داخستنی شیفت", "إغلاق الوردية", "Close shift");

        // ---------------- POS ----------------
        A("pos.scan_hint", "بارکۆد سکان بکە یان ناوی کاڵا بنووسە…  (3* = سێ دانە)", "امسح الباركود أو اكتب اسم المنتج…  (3* = ثلاث قطع)", "Scan a barcode or type a product name…  (3* = three items)");
        // The Kurdish and Arabic texts use an em dash like English does. Keep the dash when
        // editing so the three versions look alike side by side.
        A("pos.empty", "سەبەتە بەتاڵە — سکان بکە بۆ دەستپێکردن", "السلة فارغة — امسح للبدء", "Cart is empty — scan to start");
        A("pos.walk_in", "کڕیاری ئاسایی", "زبون عادي", "Walk-in customer");
        // One slot holding a debt figure. Get inserts no currency or number formatting, so the
        // text shows whatever string the caller passes.
        A("pos.customer_debt", "قەرز: {0}", "الدين: {0}", "Debt: {0}");
        A("pos.items", "ژمارەی ڕیز", "عدد الأصناف", "Lines");
        A("pos.subtotal", "کۆی گشتی", "المجموع", "Subtotal");
        A("pos.discount", "داشکاندن", "الخصم", "Discount");
        A("pos.total", "کۆی کۆتایی", "الإجمالي", "Total");
        A("pos.pay", "پارەدان", "الدفع", "Pay");
        A("pos.pay_card", "کارت", "بطاقة", "Card");
        A("pos.pay_credit", "قەرز", "آجل", "On credit");
        A("pos.qty", "بڕ", "الكمية", "Quantity");
        A("pos.price", "نرخ", "السعر", "Price");
        A("pos.line_discount", "داشکاندنی ڕیز", "خصم صنف", "Line discount");
        A("pos.invoice_discount", "داشکاندنی پسوولە", "خصم الفاتورة", "Invoice discount");
        A("pos.hold", "هەڵگرتن", "تعليق", "Hold");
        A("pos.resume", "گەڕاندنەوەی سەبەتە", "استرجاع سلة", "Resume");
        A("pos.reprint", "چاپکردنەوە", "إعادة طباعة", "Reprint");
        A("pos.return", "گەڕاندنەوە", "مرتجع", "Return");
        A("pos.clear", "پاککردنەوە", "مسح", "Clear");
        A("pos.not_found", "کاڵا نەدۆزرایەوە: {0}", "المنتج غير موجود: {0}", "Product not found: {0}");
        // Like pos.not_found, this takes the scanned barcode in {0}, but it ends in a question.
        // That makes it suited to a yes/no prompt rather than a plain notice.
        A("pos.not_found_add", "بارکۆدی {0} لە سیستەمدا نییە. وەک کاڵای نوێ زیادی بکەیت؟", "الباركود {0} غير موجود. إضافته كمنتج جديد؟", "Barcode {0} is not in the system. Add it as a new product?");
        A("pos.enter_weight", "کێشی «{0}»", "وزن «{0}»", "Weight of “{0}”");
        A("pos.weight_kg", "کێش (کیلۆ)", "الوزن (كغ)", "Weight (kg)");
        // Price prompt with the product name in {0}, parallel to pos.enter_weight. Both wrap the
        // name in «» in Kurdish and Arabic and in curly quotes in English.
        A("pos.enter_price", "نرخی «{0}»", "سعر «{0}»", "Price of “{0}”");
        A("pos.stock_warning", "ئاگاداری: «{0}» لە کۆگادا نەماوە.", "تنبيه: «{0}» غير متوفر في المخزون.", "Warning: “{0}” is out of stock.");
        A("pos.change_qty", "گۆڕینی بڕی «{0}»", "تغيير كمية «{0}»", "Change quantity — {0}");
        A("pos.change_price", "گۆڕینی نرخی «{0}»", "تغيير سعر «{0}»", "Change price — {0}");
        A("pos.discount_for", "داشکاندن — {0}", "خصم — {0}", "Discount — {0}");
        // Shows the amount a discount is taken from. The next two labels offer an amount or,
        // introduced by "or", a percentage as alternatives. For example, a base of 20,000 with 10%
        // corresponds to an amount of 2,000.
        A("pos.discount_base", "بڕی بنەڕەت: {0}", "المبلغ الأساسي: {0}", "Base amount: {0}");
        A("pos.discount_amount", "بڕی داشکاندن", "مبلغ الخصم", "Discount amount");
        A("pos.discount_percent", "یان ڕێژەی سەدی (%)", "أو النسبة المئوية (%)", "or percentage (%)");
        A("pos.clear_confirm", "سەبەتەکە پاک بکرێتەوە؟", "هل تريد مسح السلة؟", "Clear the cart?");
        A("pos.hold_label", "ناوی سەبەتە", "اسم السلة", "Cart label");
        A("pos.held", "سەبەتە هەڵگیرا", "تم تعليق السلة", "Cart held");
        A("pos.no_held", "هیچ سەبەتەیەکی هەڵگیراو نییە", "لا توجد سلال معلقة", "No held carts");
        A("pos.finish_current", "سەرەتا سەبەتەی ئێستا تەواو بکە یان هەڵیبگرە.", "أنهِ السلة الحالية أو علّقها أولاً.", "Finish or hold the current cart first.");
        // Two slots: {0} is the customer name in quotes and {1} is the limit. err.credit_limit
        // further down uses the same slots and order, but this text ends in "Continue?" while that
        // one only states the fact.
        A("pos.over_limit", "قەرزی «{0}» لە سنووری {1} تێدەپەڕێت. بەردەوام بیت؟", "دين «{0}» يتجاوز الحد {1}. متابعة؟", "“{0}” will exceed the credit limit {1}. Continue?");
        A("pos.sale_done", "فرۆشتن تۆمار کرا — {0}", "تم تسجيل البيع — {0}", "Sale saved — {0}");
        // Extends pos.sale_done with a second slot, {1}, for the change due. {0} keeps the same
        // place and meaning in both entries, so the same first argument can be passed to either.
        A("pos.sale_done_change", "فرۆشتن تۆمار کرا — {0} · باقی: {1}", "تم البيع — {0} · الباقي: {1}", "Sale saved — {0} · change: {1}");
        A("pos.no_last_sale", "هیچ فرۆشتنێک نییە بۆ چاپکردنەوە", "لا توجد فاتورة لإعادة الطباعة", "No sale to reprint");
        A("pos.leave_cart", "سەبەتەکە کاڵای تێدایە. بەردەوام بیت؟", "السلة تحتوي منتجات. متابعة؟", "The cart has items. Continue anyway?");

        // ---------------- payment ----------------
        A("pay.title", "پارەدان", "الدفع", "Payment");
        A("pay.total_due", "بڕی داواکراو", "المبلغ المطلوب", "Amount due");
        A("pay.cash_received", "پارەی وەرگیراو (نەقد)", "النقد المستلم", "Cash received");
        A("pay.card", "کارت", "بطاقة", "Card");
        A("pay.credit", "قەرز (لەسەر حسابی کڕیار)", "آجل (على حساب العميل)", "Credit (customer account)");
        A("pay.change", "باقی بۆ کڕیار", "الباقي للزبون", "Change");
        A("pay.remaining", "ماوە", "المتبقي", "Remaining");
        // Describes card plus credit being larger than the amount due. For example, a total of
        // 10,000 with card 6,000 and credit 5,000 gives 11,000 against 10,000, which is the
        // situation this text reports.
        A("pay.too_much", "بڕی کارت + قەرز زیاترە لە کۆی پسوولە", "مبلغ البطاقة + الآجل أكبر من الإجمالي", "Card + credit exceed the total");
        A("pay.exact", "بڕی تەواو", "المبلغ بالضبط", "Exact");
        A("pay.print", "چاپکردنی پسوولە", "طباعة الفاتورة", "Print receipt");
        A("pay.confirm", "تەواوکردنی فرۆشتن", "إتمام البيع", "Complete sale");
        A("pay.customer", "کڕیار: {0} — قەرزی ئێستا {1}", "العميل: {0} — الدين الحالي {1}", "Customer: {0} — current debt {1}");
        // Uppercase payment codes sit beside lowercase keys. "pay.card" and "pay.CARD" hold
        // identical text in all three languages, but "pay.credit" is longer than "pay.CREDIT".
        // Neither member of a pair can be removed as a duplicate, because a lookup in the other
        // case would then return its raw key.
        A("pay.CASH", "نەقد", "نقداً", "Cash");
        A("pay.CARD", "کارت", "بطاقة", "Card");
        A("pay.CREDIT", "قەرز", "آجل", "Credit");
        A("pay.MIXED", "تێکەڵ", "مختلط", "Mixed");

        // ---------------- receipt ----------------
        A("rcpt.invoice", "ژمارەی پسوولە", "رقم الفاتورة", "Invoice");
        A("rcpt.cashier", "قاسەچی", "الكاشير", "Cashier");
        // The English "COPY" is uppercase on purpose, as a stamp-like word. Kurdish and Arabic
        // have no letter case, so they carry the plain word.
        A("rcpt.copy", "کۆپی", "نسخة", "COPY");
        A("rcpt.balance", "قەرزی ماوە", "الرصيد المتبقي", "Balance due");
        A("rcpt.preview", "پێشبینینی پسوولە", "معاينة الفاتورة", "Receipt preview");
        A("rcpt.default_footer", "سوپاس بۆ سەردانتان", "شكراً لزيارتكم", "Thank you for shopping with us");
        // The wording states that the sale is already saved when printing fails, and points the
        // user to reprinting, labeled by pos.reprint, instead of selling again.
        A("print.failed", "چاپکردن سەرنەکەوت. فرۆشتنەکە پاشەکەوت کراوە و دەتوانیت دووبارە چاپی بکەیتەوە.", "فشلت الطباعة. البيع محفوظ ويمكن إعادة الطباعة.", "Printing failed. The sale is saved and can be reprinted.");
        A("print.not_found", "چاپکەری «{0}» نەدۆزرایەوە.", "الطابعة «{0}» غير موجودة.", "Printer “{0}” not found.");

        // ---------------- returns ----------------
        A("ret.title", "گەڕاندنەوەی کاڵا", "مرتجع مبيعات", "Sales return");
        // The label tells the user either to type the original invoice number or to scan the
        // receipt's barcode. ret.not_found reports the case where neither matches.
        A("ret.invoice_no", "ژمارەی پسوولەی سەرەکی (یان سکانی بارکۆدی پسوولە)", "رقم الفاتورة الأصلية (أو امسح باركود الفاتورة)", "Original invoice no. (or scan the receipt barcode)");
        A("ret.not_found", "پسوولە نەدۆزرایەوە.", "الفاتورة غير موجودة.", "Invoice not found.");
        // Three slots in the same order in all languages, separated by em dashes. {0} follows the
        // word "Invoice", and the other two are extra details passed by the caller.
        A("ret.for_invoice", "پسوولە {0} — {1} — {2}", "الفاتورة {0} — {1} — {2}", "Invoice {0} — {1} — {2}");
        A("ret.qty", "بڕی گەڕاوە", "الكمية المرتجعة", "Return qty");
        A("ret.restock", "دۆخی کاڵا", "حالة المنتج", "Condition");
        A("ret.to_stock", "باشە، بۆ کۆگا", "سليم، للمخزون", "Good, to stock");
        A("ret.refund_method", "شێوازی گەڕاندنەوەی پارە", "طريقة الاسترداد", "Refund method");
        A("ret.to_account", "کەمکردنەوە لە قەرزی کڕیار", "خصم من دين العميل", "Reduce customer debt");
        A("ret.amount", "بڕی گەڕاندنەوە:", "مبلغ الاسترداد:", "Refund amount:");
        A("ret.confirm", "تۆمارکردنی گەڕاندنەوە", "تسجيل المرتجع", "Save return");
        // Two slots separated by an em dash, after a colon. The order is the same in all three
        // texts.
        A("ret.done", "گەڕاندنەوە تۆمار کرا: {0} — {1}", "تم تسجيل المرتجع: {0} — {1}", "Return saved: {0} — {1}");

        // ---------------- customers & suppliers ----------------
        A("cust.pick", "هەڵبژاردنی کڕیار", "اختيار عميل", "Choose customer");
        A("cust.search", "گەڕان بە ناو یان ژمارەی مۆبایل…", "بحث بالاسم أو الهاتف…", "Search by name or phone…");
        A("cust.new", "کڕیاری نوێ", "عميل جديد", "New customer");
        A("cust.edit", "دەستکاری کڕیار", "تعديل عميل", "Edit customer");
        // States the rule that a credit limit of 0 means no limit. With limit 0, a customer of any
        // debt is described as unlimited, so 0 must not be read as "no credit allowed".
        A("cust.limit_hint", "سنووری قەرز: 0 = بێ سنوور.", "حد الدين: 0 = بلا حد.", "Credit limit: 0 = no limit.");
        A("cust.only_debtors", "تەنها قەرزداران", "المدينون فقط", "Debtors only");
        A("cust.debt", "قەرز", "الدين", "Debt");
        A("cust.receive", "وەرگرتنی پارە", "استلام دفعة", "Receive payment");
        A("cust.statement", "کەشفی حساب", "كشف الحساب", "Account statement");
        // {0} is a count of customers and {1} a total debt amount. The Kurdish and Arabic texts
        // put the count before the noun, just like English.
        A("cust.total_debt", "{0} کڕیار · کۆی قەرز: {1}", "{0} عميل · إجمالي الديون: {1}", "{0} customers · total debt: {1}");
        A("cust.current_debt", "قەرزی ئێستا: {0}", "الدين الحالي: {0}", "Current debt: {0}");
        A("cust.delete_confirm", "«{0}» بسڕدرێتەوە؟", "حذف «{0}»؟", "Delete “{0}”?");
        A("sup.new", "دابینکەری نوێ", "مورد جديد", "New supplier");
        A("sup.edit", "دەستکاری دابینکەر", "تعديل مورد", "Edit supplier");
        A("sup.search", "گەڕانی دابینکەر…", "بحث عن مورد…", "Search suppliers…");
        // The Kurdish and English texts frame the balance from the shop's side ("we owe").
        // sup.total_due and sup.current_due below use the same viewpoint.
        A("sup.due", "قەرزی ئێمە", "المستحق له", "We owe");
        A("sup.pay", "پارەدان بە دابینکەر", "دفع للمورد", "Pay supplier");
        A("sup.total_due", "{0} دابینکەر · کۆی قەرزی ئێمە: {1}", "{0} مورد · إجمالي المستحق: {1}", "{0} suppliers · total owed: {1}");
        A("sup.current_due", "قەرزی ئێمە: {0}", "المستحق: {0}", "Currently owed: {0}");
        // Ledger entry types use uppercase suffixes: SALE, PAYMENT, RETURN and PURCHASE. Lookup
        // keeps their case. ledger.SALE reads "Credit sale", not plain "Sale".
        A("ledger.SALE", "فرۆشتن بە قەرز", "بيع آجل", "Credit sale");
        A("ledger.PAYMENT", "پارەدان", "دفعة", "Payment");
        A("ledger.RETURN", "گەڕاندنەوە", "مرتجع", "Return");
        A("ledger.PURCHASE", "کڕین", "شراء", "Purchase");

        // ---------------- products ----------------
        A("prod.add", "کاڵای نوێ", "منتج جديد", "New product");
        A("prod.edit", "دەستکاری کاڵا", "تعديل منتج", "Edit product");
        A("prod.search", "گەڕان بە ناو، SKU یان بارکۆد…", "بحث بالاسم أو الرمز أو الباركود…", "Search name, SKU or barcode…");
        A("prod.all_categories", "هەموو پۆلەکان", "كل الفئات", "All categories");
        A("prod.show_inactive", "ناچالاکەکانیش", "إظهار غير النشطة", "Show inactive");
        A("prod.categories", "پۆلەکان", "الفئات", "Categories");
        A("prod.new_category", "پۆلی نوێ", "فئة جديدة", "New category");
        // The confirmation states that deleting a category keeps its products. {0} holds the
        // category name in quotes.
        A("prod.delete_category", "پۆلی «{0}» بسڕدرێتەوە؟ کاڵاکان دەمێننەوە.", "حذف الفئة «{0}»؟ المنتجات ستبقى.", "Delete category “{0}”? Products are kept.");
        A("prod.labels", "لیبڵی بارکۆد", "ملصقات الباركود", "Barcode labels");
        A("prod.label_copies", "ژمارەی لیبڵ", "عدد الملصقات", "Number of labels");
        A("prod.import", "هاوردە (Excel/CSV)", "استيراد (Excel/CSV)", "Import (Excel/CSV)");
        A("prod.count", "{0} کاڵا", "{0} منتج", "{0} products");
        // The text promises that an item with sales history is deactivated instead of deleted. It
        // pairs with prod.show_inactive and prod.active, which label that state.
        A("prod.delete_confirm", "«{0}» بسڕدرێتەوە؟ ئەگەر مێژووی فرۆشتنی هەبێت، تەنها ناچالاک دەکرێت.", "حذف «{0}»؟ إن كان له مبيعات سيتم تعطيله فقط.", "Delete “{0}”? If it has history it will be deactivated instead.");
        A("prod.select_first", "سەرەتا کاڵایەک هەڵبژێرە.", "اختر منتجاً أولاً.", "Select an item first.");
        A("prod.unit_name", "یەکە (دانە، کیلۆ، لیتر…)", "الوحدة (قطعة، كغ، لتر…)", "Unit (pc, kg, L…)");
        A("prod.scale_code", "کۆدی تەرازوو (PLU)", "رمز الميزان (PLU)", "Scale code (PLU)");
        A("prod.weighted", "کاڵای کێشی (بە کیلۆ)", "منتج بالوزن (كغ)", "Sold by weight (kg)");
        A("prod.track_expiry", "بەسەرچوون تۆمار بکرێت", "تتبع تاريخ الانتهاء", "Track expiry dates");
        A("prod.active", "چالاک", "نشط", "Active");
        A("prod.opening_stock", "بڕی سەرەتایی", "الكمية الافتتاحية", "Opening stock");
        A("prod.opening_expiry", "بەرواری بەسەرچوون", "تاريخ الانتهاء", "Expiry date");
        A("prod.stock_hint", "بڕی کۆگا لە ڕێگەی کڕین، ژماردن یان گۆڕانکاری دەگۆڕێت.", "يتغير المخزون عبر الشراء أو الجرد أو التسوية.", "Stock changes through purchases, counts or adjustments.");
        A("prod.barcodes", "بارکۆدەکان و یەکەکان", "الباركودات والوحدات", "Barcodes & units");
        // Describes one barcode per selling unit, with a piece count and an optional own price; an
        // empty price means unit price times count. For example, with a piece at 500 and a carton
        // of 24 left empty, the carton works out to 24 × 500 = 12,000.
        A("prod.barcodes_hint", "بۆ هەر یەکەیەک بارکۆدێک: دانە = 1، پاکەت = 6، کارتۆن = 24 … بە نرخی تایبەت (بەتاڵ = نرخی دانە × بڕ).", "باركود لكل وحدة: قطعة = 1، علبة = 6، كرتون = 24 … مع سعر خاص (فارغ = سعر القطعة × الكمية).", "One barcode per unit: piece = 1, pack = 6, carton = 24 … with its own price (empty = unit price × qty).");
        A("prod.pack_label", "ناوی یەکە (پاکەت، کارتۆن)", "اسم الوحدة (علبة، كرتون)", "Unit label (pack, carton)");
        A("prod.pack_qty", "ژمارەی دانە", "عدد القطع", "Pieces");
        A("prod.pack_price", "نرخی ئەم یەکەیە", "سعر هذه الوحدة", "Price of this unit");
        A("prod.add_barcode", "بارکۆدی تر", "باركود آخر", "Add barcode");
        A("prod.generate_barcode", "دروستکردنی بارکۆدی ناوخۆیی", "توليد باركود داخلي", "Generate internal barcode");
        A("prod.cost_above_price", "نرخی کڕین لە نرخی فرۆشتن زیاترە. بەردەوام بیت؟", "سعر الشراء أعلى من سعر البيع. متابعة؟", "Cost is higher than the selling price. Continue?");
        A("prod.save_next", "پاشەکەوت و کاڵای دواتر", "حفظ والمنتج التالي", "Save & next");
        // Two slots: {0} is the barcode and {1} is the name of the product already holding it.
        // err.barcode_used further down reports the same clash without naming the other product.
        A("prod.barcode_exists", "بارکۆدی {0} پێشتر بۆ «{1}» تۆمار کراوە.", "الباركود {0} مسجل مسبقاً لـ «{1}».", "Barcode {0} is already used by “{1}”.");
        A("prod.scan_first", "بارکۆدی سەر کاڵاکە سکان بکە، پاشان ناو و نرخ بنووسە.", "امسح باركود المنتج ثم اكتب الاسم والسعر.", "Scan the barcode on the item, then type its name and price.");
        // The import column names name, barcode, sku, category, price, cost, stock, min, unit,
        // weighted and expiry stay in English in all three texts, because they are literal header
        // names. The text adds that Kurdish and Arabic headers are also recognized.
        A("imp.hint", "فایلی Excel (xlsx) یان CSV بە ستوونەکانی: name, barcode, sku, category, price, cost, stock, min, unit, weighted, expiry (ناوی کوردی و عەرەبیش دەناسرێتەوە).", "ملف Excel أو CSV بالأعمدة: name, barcode, sku, category, price, cost, stock, min, unit, weighted, expiry (تُقبل الأسماء العربية والكردية).", "Excel (xlsx) or CSV with columns: name, barcode, sku, category, price, cost, stock, min, unit, weighted, expiry (Kurdish/Arabic headers also work).");
        A("imp.choose_file", "هەڵبژاردنی فایل", "اختيار ملف", "Choose file");
        A("imp.template", "داگرتنی نموونە", "تنزيل نموذج", "Download template");
        A("imp.status", "دۆخ", "الحالة", "Status");
        A("imp.import_selected", "هاوردەکردنی دیاریکراوەکان", "استيراد المحدد", "Import selected");
        // Five slots: {0} is the row total, and {1} to {4} count new, existing, in-file duplicate
        // and error rows. With arguments 20, 12, 3, 2 and 3, the English reads "20 rows: 12 new ·
        // 3 existing (price update) · 2 duplicate in file · 3 errors".
        A("imp.summary", "{0} ڕیز: {1} نوێ · {2} هەیە (نوێکردنەوەی نرخ) · {3} دووبارە لە فایل · {4} هەڵە", "{0} سطر: {1} جديد · {2} موجود (تحديث السعر) · {3} مكرر في الملف · {4} خطأ", "{0} rows: {1} new · {2} existing (price update) · {3} duplicate in file · {4} errors");
        A("imp.confirm", "{0} ڕیز هاوردە بکرێت؟", "استيراد {0} سطر؟", "Import {0} rows?");
        A("imp.done", "تەواو: {0} کاڵای نوێ، {1} نوێکرایەوە.", "تم: {0} منتج جديد، {1} تحديث.", "Done: {0} created, {1} updated.");
        // Uppercase status codes NEW, UPDATE, DUP_FILE and ERROR sit beside the lowercase set
        // imp.new, imp.exists and imp.dup_file. The two sets have different texts, for example
        // "Exists — update" versus "Exists", so each case must be looked up as written.
        A("imp.NEW", "نوێ", "جديد", "New");
        A("imp.UPDATE", "هەیە — نوێکردنەوە", "موجود — تحديث", "Exists — update");
        A("imp.DUP_FILE", "دووبارە لە فایل", "مكرر في الملف", "Duplicate in file");
        A("imp.ERROR", "هەڵە", "خطأ", "Error");
        A("imp.new", "نوێ", "جديد", "New");
        A("imp.exists", "هەیە", "موجود", "Exists");
        A("imp.dup_file", "دووبارە", "مكرر", "Duplicate");
        A("imp.no_name", "ناو نییە", "بدون اسم", "No name");

        // ---------------- inventory ----------------
        A("inv.stock", "بڕی کۆگا", "المخزون", "Stock");
        A("inv.expiry", "بەسەرچوون", "الصلاحية", "Expiry");
        A("inv.moves", "جووڵەی کۆگا", "حركات المخزون", "Stock movements");
        A("inv.adjust", "گۆڕانکاری بڕ", "تسوية الكمية", "Adjust stock");
        A("inv.count", "ژماردنی کۆگا", "جرد المخزون", "Stock count");
        A("inv.f_all", "هەموو", "الكل", "All");
        A("inv.f_low", "کەم", "منخفض", "Low");
        A("inv.f_out", "نەماو", "نفد", "Out");
        A("inv.f_expiring", "نزیکی بەسەرچوون", "قارب على الانتهاء", "Expiring");
        // {0} is a product count and {1} a stock value. The text states that value is at selling
        // price, in contrast to col.stock_value_cost further down.
        A("inv.summary", "{0} کاڵا · بەهای کۆگا بە نرخی فرۆشتن: {1}", "{0} منتج · قيمة المخزون بسعر البيع: {1}", "{0} products · stock value at selling price: {1}");
        // {0} is the number of days ahead. The Kurdish and Arabic texts keep the English word
        // "batch" in Kurdish or use its Arabic equivalent; only the Kurdish keeps the Latin word.
        A("inv.expiry_hint", "ئەو batch ـانەی لە {0} ڕۆژی داهاتوودا بەسەردەچن یان بەسەرچوون.", "الدفعات التي تنتهي خلال {0} يوماً أو انتهت.", "Batches expiring within {0} days or already expired.");
        A("inv.write_off", "لابردن لە کۆگا", "شطب من المخزون", "Write off");
        // The Kurdish text mentions {1} before {0}, while Arabic and English keep {1} before {0}
        // as well but in different positions around the verb. Slot numbers, not positions, tie
        // text to arguments, so the caller always passes name, amount and expiry date in that
        // order.
        A("inv.write_off_confirm", "{1} لە «{0}» (بەسەرچوون {2}) لە کۆگا لابدرێت؟", "شطب {1} من «{0}» (انتهاء {2})؟", "Write off {1} of “{0}” (expiry {2})?");
        A("inv.expired_reason", "بەسەرچوو", "منتهي الصلاحية", "Expired");
        A("inv.current_stock", "بڕی ئێستا: {0}", "الكمية الحالية: {0}", "Current stock: {0}");
        A("inv.direction", "جۆری گۆڕانکاری", "نوع التسوية", "Direction");
        A("inv.increase", "زیادکردن (+)", "زيادة (+)", "Increase (+)");
        A("inv.decrease", "کەمکردنەوە (−)", "نقصان (−)", "Decrease (−)");
        // The text states that a count records only differences. With a system stock of 10 and a
        // counted 8, only the gap of 2 is described as recorded, not the 8.
        A("inv.count_hint", "کاڵا سکان بکە و بڕی ژمێردراو بنووسە. تەنها جیاوازی تۆمار دەکرێت.", "امسح المنتج وأدخل الكمية المعدودة. يُسجَّل الفرق فقط.", "Scan items and type the counted quantity. Only differences are recorded.");
        A("inv.count_scan", "سکان یان ناوی کاڵا + Enter", "امسح أو اكتب الاسم + Enter", "Scan or type name + Enter");
        A("inv.system", "سیستەم", "النظام", "system");
        A("inv.save_count", "پاشەکەوتی ژماردن", "حفظ الجرد", "Save count");
        A("inv.count_saved", "ژماردن پاشەکەوت کرا ({0} کاڵا)", "تم حفظ الجرد ({0} منتج)", "Count saved ({0} items)");
        // Adjustment reasons use lowercase suffixes, unlike the uppercase move codes below.
        // "reason.other" and "exp.other" carry the same words but are separate keys.
        A("reason.damaged", "تێکچوو", "تالف", "Damaged");
        A("reason.lost", "ونبوو", "مفقود", "Lost");
        A("reason.gift", "دیاری / نموونە", "هدية / عينة", "Gift / sample");
        A("reason.internal_use", "بەکارهێنانی ناوخۆیی", "استخدام داخلي", "Internal use");
        A("reason.found", "دۆزرایەوە", "تم العثور عليه", "Found");
        A("reason.correction", "ڕاستکردنەوە", "تصحيح", "Correction");
        A("reason.other", "هی تر", "أخرى", "Other");
        // Stock movement codes use uppercase suffixes, including the two-part PURCHASE_RETURN and
        // WRITE_OFF. move.RETURN reads "Customer return", which keeps it distinct from the
        // supplier-side move.PURCHASE_RETURN.
        A("move.SALE", "فرۆشتن", "بيع", "Sale");
        A("move.RETURN", "گەڕاندنەوەی کڕیار", "مرتجع عميل", "Customer return");
        A("move.PURCHASE", "کڕین", "شراء", "Purchase");
        A("move.PURCHASE_RETURN", "گەڕاندنەوە بۆ دابینکەر", "مرتجع للمورد", "Return to supplier");
        A("move.ADJUST", "گۆڕانکاری", "تسوية", "Adjustment");
        A("move.COUNT", "ژماردن", "جرد", "Count");
        A("move.OPENING", "بڕی سەرەتایی", "رصيد افتتاحي", "Opening");
        A("move.WRITE_OFF", "لابردن", "شطب", "Write-off");

        // ---------------- purchases ----------------
        A("pur.new", "پسوولەی کڕینی نوێ", "فاتورة شراء جديدة", "New purchase");
        // Same texts as move.PURCHASE_RETURN in all three languages, stored under a second key.
        // Changing one does not change the other.
        A("pur.new_return", "گەڕاندنەوە بۆ دابینکەر", "مرتجع للمورد", "Return to supplier");
        A("pur.supplier_invoice", "ژمارەی پسوولەی دابینکەر", "رقم فاتورة المورد", "Supplier invoice no.");
        A("pur.add_product", "زیادکردنی کاڵا", "إضافة منتج", "Add product");
        A("pur.scan_hint", "بارکۆد یان ناو + Enter", "باركود أو اسم + Enter", "Barcode or name + Enter");
        A("pur.unit_cost", "نرخی کڕینی یەکە", "سعر شراء الوحدة", "Unit cost");
        A("pur.new_price", "نرخی فرۆشتنی نوێ", "سعر البيع الجديد", "New sell price");
        A("pur.paid_from_drawer", "پارە لە قاسە دراوە", "مدفوع من الصندوق", "Paid from the cash drawer");
        A("pur.refund_to_drawer", "پارە گەڕایەوە ناو قاسە", "المبلغ أُعيد للصندوق", "Refund put in the drawer");
        A("pur.refunded", "پارەی گەڕاوە", "المبلغ المسترد", "Refunded");
        A("pur.create_product", "«{0}» نەدۆزرایەوە. کاڵای نوێ دروست بکرێت؟", "«{0}» غير موجود. إنشاء منتج جديد؟", "“{0}” not found. Create a new product?");
        // {0} is a product name. The expected format yyyy-mm-dd is written literally in Latin
        // letters in all three texts, so a date such as 2025-03-09 matches it.
        A("pur.bad_date", "بەرواری بەسەرچوونی «{0}» دروست نییە (yyyy-mm-dd).", "تاريخ انتهاء «{0}» غير صحيح (yyyy-mm-dd).", "Expiry date of “{0}” is invalid (yyyy-mm-dd).");
        A("pur.saved", "پسوولە پاشەکەوت کرا: {0}", "تم حفظ الفاتورة: {0}", "Saved: {0}");

        // ---------------- cash & shifts & Z-report ----------------
        A("cash.current", "شیفتی ئێستا", "الوردية الحالية", "Current shift");
        A("cash.history", "مێژووی شیفتەکان", "سجل الورديات", "Shift history");
        A("cash.moves", "جووڵەی قاسە", "حركات الصندوق", "Drawer movements");
        // In English the slot follows "#", while Kurdish and Arabic put it after the word for
        // number. The caller passes only the bare shift number.
        A("cash.shift_no", "شیفتی ژمارە {0}", "الوردية رقم {0}", "Shift #{0}");
        A("cash.in", "پارە خستنە ناو قاسە", "إيداع في الصندوق", "Cash in");
        A("cash.out", "پارە دەرهێنان", "سحب من الصندوق", "Cash out");
        A("cash.print_report", "چاپی ڕاپۆرتی شیفت", "طباعة تقرير الوردية", "Print shift report");
        A("cash.expected_is", "پارەی چاوەڕوانکراو لە قاسە: {0}", "النقد المتوقع في الصندوق: {0}", "Expected cash in drawer: {0}");
        A("cash.blind_count", "پارەی ناو قاسە بژمێرە و بڕەکە بنووسە.", "عُدّ النقد في الصندوق وأدخل المبلغ.", "Count the cash in the drawer and enter the amount.");
        A("cash.diff_confirm", "جیاوازی هەیە: {0}. شیفت دابخرێت؟", "يوجد فرق: {0}. إغلاق الوردية؟", "There is a difference of {0}. Close the shift?");
        // Contains three "\n" line breaks, so the message shows four lines: a heading, then
        // expected, counted and difference in slots {0}, {1} and {2}. A dialog showing it must
        // keep line breaks for the layout to hold.
        A("cash.closed", "شیفت داخرا.\nچاوەڕوانکراو: {0}\nژمێردراو: {1}\nجیاوازی: {2}", "تم إغلاق الوردية.\nالمتوقع: {0}\nالمعدود: {1}\nالفرق: {2}", "Shift closed.\nExpected: {0}\nCounted: {1}\nDifference: {2}");
        // Four slots: {0} is the invoice count, {1} the sales total, {2} card and {3} credit. All
        // three texts use them in that order, separated by "·".
        A("cash.other_sales", "فرۆشتن: {0} پسوولە بە {1} · کارت: {2} · قەرز: {3}", "المبيعات: {0} فاتورة بـ {1} · بطاقة: {2} · آجل: {3}", "Sales: {0} invoices, {1} · card: {2} · credit: {3}");
        A("cash.z_report", "ڕاپۆرتی شیفت", "تقرير الوردية", "Shift report");
        A("cash.sales_count", "ژمارەی پسوولە", "عدد الفواتير", "Invoices");
        A("cash.sales_total", "کۆی فرۆشتن", "إجمالي المبيعات", "Sales total");
        // Drawer movement codes use uppercase suffixes, including CUSTOMER_PAYMENT and
        // SUPPLIER_PAYMENT. cash.SALE reads "Cash sales", which keeps it separate from the general
        // cash.sales_total.
        A("cash.SALE", "فرۆشتنی نەقد", "مبيعات نقدية", "Cash sales");
        A("cash.REFUND", "گەڕاندنەوەی پارە", "مبالغ مستردة", "Refunds");
        A("cash.CASH_IN", "پارەی زیادکراو", "إيداعات", "Cash in");
        A("cash.CASH_OUT", "پارەی دەرهێنراو", "سحوبات", "Cash out");
        A("cash.EXPENSE", "خەرجی", "مصاريف", "Expenses");
        A("cash.CUSTOMER_PAYMENT", "پارەی کڕیاران", "دفعات العملاء", "Customer payments");
        A("cash.SUPPLIER_PAYMENT", "پارەدان بە دابینکەر", "دفعات الموردين", "Supplier payments");

        // ---------------- expenses ----------------
        A("exp.add", "خەرجی نوێ", "مصروف جديد", "New expense");
        A("exp.from_drawer", "لە قاسە", "من الصندوق", "From drawer");
        // {0} is a count of expenses and {1} their total, the same shape as cust.total_debt.
        A("exp.summary", "{0} خەرجی · کۆ: {1}", "{0} مصروف · المجموع: {1}", "{0} expenses · total: {1}");
        A("exp.delete_confirm", "ئەم خەرجییە بسڕدرێتەوە؟", "حذف هذا المصروف؟", "Delete this expense?");
        // Expense category labels use lowercase suffixes. Like all entries, each is only a display
        // text, so adding a category here gives it three translations and nothing more.
        A("exp.rent", "کرێ", "إيجار", "Rent");
        A("exp.salaries", "مووچە", "رواتب", "Salaries");
        A("exp.electricity", "کارەبا", "كهرباء", "Electricity");
        A("exp.generator", "مۆلیدە", "مولدة", "Generator");
        A("exp.water", "ئاو", "ماء", "Water");
        A("exp.internet", "ئینتەرنێت", "إنترنت", "Internet");
        A("exp.transport", "گواستنەوە", "نقل", "Transport");
        A("exp.maintenance", "چاککردنەوە", "صيانة", "Maintenance");
        A("exp.cleaning", "پاککردنەوە", "تنظيف", "Cleaning");
        A("exp.other", "هی تر", "أخرى", "Other");

        // ---------------- sales history ----------------
        A("sales.search", "ژمارەی پسوولە یان کڕیار…", "رقم الفاتورة أو العميل…", "Invoice no. or customer…");
        A("sales.select", "ڕیزێک هەڵبژێرە", "اختر سطراً", "Select a row");
        // Three slots: {0} is the invoice count, {1} the total and {2} the returned amount. The
        // order is the same in all three texts.
        A("sales.summary", "{0} پسوولە · کۆ: {1} · گەڕاوە: {2}", "{0} فاتورة · المجموع: {1} · المرتجع: {2}", "{0} invoices · total: {1} · returned: {2}");
        // In English the multiplication sign follows the slot, as "printed 3×". Kurdish and Arabic
        // use a word for "times" instead, so the caller passes only the bare count.
        A("sales.printed", "{0} جار چاپکراوە", "طُبعت {0} مرة", "printed {0}×");

        // ---------------- dashboard ----------------
        A("dash.today_sales", "فرۆشتنی ئەمڕۆ", "مبيعات اليوم", "Today's sales");
        A("dash.today_profit", "قازانجی ناخاوێنی ئەمڕۆ", "الربح الإجمالي اليوم", "Today's gross profit");
        A("dash.invoices_today", "پسوولەکانی ئەمڕۆ", "فواتير اليوم", "Invoices today");
        A("dash.month_sales", "فرۆشتنی ئەم مانگە", "مبيعات هذا الشهر", "This month");
        A("dash.products", "کاڵای چالاک", "المنتجات النشطة", "Active products");
        A("dash.invoices", "{0} پسوولە", "{0} فاتورة", "{0} invoices");
        // The percent sign sits outside the slot in all three texts. The caller passes a bare
        // number such as 23.5 to get "Margin 23.5%"; an already formatted "23.5%" would print a
        // doubled sign.
        A("dash.margin", "ڕێژەی قازانج {0}%", "هامش الربح {0}%", "Margin {0}%");
        A("dash.debts", "قەرزی کڕیاران: {0}", "ديون العملاء: {0}", "Customer debts: {0}");
        A("dash.out_of_stock", "{0} کاڵا نەماوە", "{0} منتج نفد", "{0} out of stock");
        A("dash.low_stock", "{0} کاڵا کەمە", "{0} منتج منخفض", "{0} low on stock");
        A("dash.expired", "{0} batch بەسەرچووە", "{0} دفعة منتهية", "{0} batches expired");
        A("dash.expiring", "{0} batch نزیکی بەسەرچوونە", "{0} دفعة قاربت على الانتهاء", "{0} batches expiring soon");
        A("dash.all_good", "هەموو شتێک باشە — ئاگادارییەک نییە", "كل شيء على ما يرام", "All good — no alerts");
        // The 14 is literal text, written with Eastern Arabic digits in Kurdish and Western digits
        // in Arabic and English. Changing the period means editing all three.
        A("dash.last14", "فرۆشتنی ١٤ ڕۆژی ڕابردوو", "مبيعات آخر 14 يوماً", "Sales — last 14 days");
        A("dash.top_today", "زۆرترین فرۆشراوی ئەمڕۆ", "الأكثر مبيعاً اليوم", "Top sellers today");
        A("dash.no_sales", "هێشتا فرۆشتن نییە.", "لا توجد مبيعات بعد.", "No sales yet.");
        A("dash.recent", "دوایین پسوولەکان", "آخر الفواتير", "Recent invoices");
        A("dash.quick", "کاری خێرا", "إجراءات سريعة", "Quick actions");

        // ---------------- shared columns ----------------
        A("col.name", "ناو", "الاسم", "Name");
        A("col.product", "کاڵا", "المنتج", "Product");
        A("col.barcode", "بارکۆد", "الباركود", "Barcode");
        A("col.sku", "کۆد (SKU)", "الرمز (SKU)", "SKU");
        A("col.category", "پۆل", "الفئة", "Category");
        A("col.price", "نرخ", "السعر", "Price");
        A("col.cost", "تێچوو", "الكلفة", "Cost");
        A("col.margin", "قازانج %", "هامش %", "Margin");
        A("col.stock", "کۆگا", "المخزون", "Stock");
        A("col.min_stock", "کەمترین بڕ", "الحد الأدنى", "Min stock");
        A("col.expiry", "بەسەرچوون", "الانتهاء", "Expiry");
        A("col.qty", "بڕ", "الكمية", "Qty");
        A("col.discount", "داشکاندن", "الخصم", "Discount");
        A("col.total", "کۆ", "المجموع", "Total");
        A("col.date", "بەروار", "التاريخ", "Date");
        A("col.user", "بەکارهێنەر", "المستخدم", "User");
        A("col.customer", "کڕیار", "العميل", "Customer");
        A("col.supplier", "دابینکەر", "المورد", "Supplier");
        A("col.invoice", "پسوولە", "الفاتورة", "Invoice");
        A("col.invoices", "پسوولەکان", "الفواتير", "Invoices");
        A("col.payment", "شێوازی پارەدان", "طريقة الدفع", "Payment");
        A("col.returns", "گەڕاوە", "المرتجعات", "Returns");
        A("col.returned", "گەڕاوە", "مُرتجع", "Returned");
        A("col.sold", "فرۆشراو", "المباع", "Sold");
        A("col.phone", "مۆبایل", "الهاتف", "Phone");
        A("col.balance", "باڵانس", "الرصيد", "Balance");
        A("col.credit_limit", "سنووری قەرز", "حد الدين", "Credit limit");
        A("col.note", "تێبینی", "ملاحظة", "Note");
        A("col.amount", "بڕی پارە", "المبلغ", "Amount");
        A("col.type", "جۆر", "النوع", "Type");
        A("col.ref", "ژمارە", "المرجع", "Reference");
        A("col.debit", "قەرز (+)", "مدين (+)", "Debit (+)");
        // The key is "col.credit_col", not "col.credit". No "col.credit" entry exists, so that key
        // would come back as itself. The header pairs with col.debit, with (+) marking debit and
        // (−) marking credit.
        A("col.credit_col", "پارەدان (−)", "دائن (−)", "Credit (−)");
        A("col.no", "ژمارە", "الرقم", "No.");
        A("col.paid", "دراو", "المدفوع", "Paid");
        A("col.batch", "Batch", "الدفعة", "Batch");
        A("col.days_left", "ڕۆژی ماوە", "الأيام المتبقية", "Days left");
        A("col.reason", "هۆکار", "السبب", "Reason");
        A("col.stock_after", "کۆگا دوای", "المخزون بعد", "Stock after");
        A("col.opened", "کرایەوە", "فُتحت", "Opened");
        A("col.closed", "داخرا", "أُغلقت", "Closed");
        A("col.opening_cash", "پارەی سەرەتایی", "المبلغ الافتتاحي", "Opening cash");
        A("col.expected", "چاوەڕوانکراو", "المتوقع", "Expected");
        A("col.counted", "ژمێردراو", "المعدود", "Counted");
        A("col.difference", "جیاوازی", "الفرق", "Difference");
        A("col.item", "بابەت", "البند", "Item");
        A("col.value", "بەها", "القيمة", "Value");
        A("col.sales", "فرۆشتن", "المبيعات", "Sales");
        A("col.net", "پوخت", "الصافي", "Net");
        A("col.profit", "قازانج", "الربح", "Profit");
        A("col.average", "تێکڕای پسوولە", "متوسط الفاتورة", "Avg invoice");
        A("col.refund", "گەڕاندنەوە بە", "الاسترداد", "Refund");
        // These two headers differ only in valuing stock at cost or at selling price. inv.summary
        // uses the selling-price value.
        A("col.stock_value_cost", "بەهای کۆگا (تێچوو)", "قيمة المخزون (كلفة)", "Stock value (cost)");
        A("col.stock_value_price", "بەهای کۆگا (فرۆشتن)", "قيمة المخزون (بيع)", "Stock value (price)");

        // ---------------- reports ----------------
        A("rep.sales_summary", "پوختەی فرۆشتن و قازانج", "ملخص المبيعات والأرباح", "Sales & profit summary");
        // Report titles use the "rep." prefix. The period labels rep.today through rep.last_month
        // below name ranges only; they hold no date values.
        A("rep.sales_daily", "فرۆشتنی ڕۆژانە", "المبيعات اليومية", "Daily sales");
        A("rep.top_products", "زۆرترین کاڵای فرۆشراو", "الأكثر مبيعاً", "Best-selling products");
        A("rep.profit_products", "قازانج بەپێی کاڵا", "الربح حسب المنتج", "Profit by product");
        A("rep.sales_by_category", "فرۆشتن بەپێی پۆل", "المبيعات حسب الفئة", "Sales by category");
        A("rep.sales_by_cashier", "فرۆشتن بەپێی قاسەچی", "المبيعات حسب الكاشير", "Sales by cashier");
        A("rep.stock", "ڕاپۆرتی کۆگا", "تقرير المخزون", "Stock report");
        A("rep.low_stock", "کاڵای کەم", "المنتجات المنخفضة", "Low stock");
        A("rep.expiry", "بەسەرچوون", "الصلاحية", "Expiry report");
        A("rep.customer_debts", "قەرزی کڕیاران", "ديون العملاء", "Customer debts");
        A("rep.supplier_balances", "حسابی دابینکەران", "أرصدة الموردين", "Supplier balances");
        A("rep.shifts", "شیفت و قاسە", "الورديات والصندوق", "Shifts & cash");
        A("rep.expenses", "خەرجییەکان", "المصاريف", "Expenses");
        A("rep.returns", "گەڕاندنەوەکان", "المرتجعات", "Returns");
        A("rep.stock_moves", "جووڵەی کۆگا", "حركات المخزون", "Stock movements");
        A("rep.period", "ماوە", "الفترة", "Period");
        A("rep.printed", "چاپکراوە لە", "طُبع في", "Printed");
        A("rep.today", "ئەمڕۆ", "اليوم", "Today");
        A("rep.this_week", "ئەم هەفتەیە", "هذا الأسبوع", "This week");
        A("rep.this_month", "ئەم مانگە", "هذا الشهر", "This month");
        A("rep.last_month", "مانگی پێشوو", "الشهر الماضي", "Last month");
        A("sum.invoices", "ژمارەی پسوولە", "عدد الفواتير", "Invoices");
        // The summary labels list gross, discounts, net, returns and net after returns, then the
        // payment split, cost and profit lines. Their keys use the "sum." prefix apart from the
        // report titles.
        A("sum.gross", "فرۆشتنی پێش داشکاندن", "المبيعات قبل الخصم", "Gross sales");
        A("sum.discounts", "داشکاندنی پسوولە", "خصومات الفواتير", "Invoice discounts");
        A("sum.net_sales", "فرۆشتنی پوخت", "صافي المبيعات", "Net sales");
        A("sum.returns", "گەڕاندنەوە", "المرتجعات", "Returns");
        A("sum.net_after_returns", "پوخت دوای گەڕاندنەوە", "الصافي بعد المرتجعات", "Net after returns");
        A("sum.cash", "نەقد", "نقداً", "Cash");
        A("sum.card", "کارت", "بطاقة", "Card");
        A("sum.credit", "قەرز", "آجل", "Credit");
        A("sum.cost", "تێچووی کاڵای فرۆشراو", "كلفة البضاعة المباعة", "Cost of goods sold");
        // Gross profit and net profit have separate labels, with sum.expenses between them. The
        // texts do not say how either figure is computed.
        A("sum.gross_profit", "قازانجی ناخاوێن", "الربح الإجمالي", "Gross profit");
        A("sum.expenses", "خەرجییەکان", "المصاريف", "Expenses");
        A("sum.net_profit", "قازانجی پوخت", "صافي الربح", "Net profit");
        A("sum.items", "ژمارەی کاڵا", "عدد المنتجات", "Items");

        // ---------------- users ----------------
        A("usr.add", "بەکارهێنەری نوێ", "مستخدم جديد", "New user");
        A("usr.edit", "دەستکاری بەکارهێنەر", "تعديل مستخدم", "Edit user");
        A("usr.full_name", "ناوی تەواو", "الاسم الكامل", "Full name");
        A("usr.role", "ڕۆڵ", "الدور", "Role");
        A("usr.permissions", "دەسەڵاتەکان", "الصلاحيات", "Permissions");
        A("usr.last_login", "دوایین چوونەژوورەوە", "آخر دخول", "Last sign-in");
        A("usr.password_again", "دووبارەکردنەوەی وشەی نهێنی", "تأكيد كلمة المرور", "Repeat password");
        A("usr.new_password_optional", "وشەی نهێنی نوێ (بەتاڵ = بێ گۆڕین)", "كلمة مرور جديدة (فارغ = بلا تغيير)", "New password (empty = keep)");
        A("usr.change_own_password", "گۆڕینی وشەی نهێنی خۆم", "تغيير كلمة مروري", "Change my password");
        A("usr.old_password", "وشەی نهێنی ئێستا", "كلمة المرور الحالية", "Current password");
        A("usr.new_password", "وشەی نهێنی نوێ", "كلمة المرور الجديدة", "New password");
        A("usr.audit", "تۆماری چالاکییەکان", "سجل النشاطات", "Activity log");
        // {0} is the number of active users a license allows. about.max_users and about.unlimited
        // label the same figure on the about page.
        A("usr.license_limit", "مۆڵەتەکەت تەنها {0} بەکارهێنەری چالاک ڕێگەپێدەدات.", "الترخيص يسمح بـ {0} مستخدمين نشطين فقط.", "Your license allows only {0} active users.");

        // ---------------- settings ----------------
        A("set.language", "زمان", "اللغة", "Language");
        A("set.theme", "ڕووکار", "المظهر", "Theme");
        A("set.theme_dark", "تاریک", "داكن", "Dark");
        A("set.theme_light", "ڕوون", "فاتح", "Light");
        A("set.market", "زانیاری مارکێت", "معلومات المتجر", "Market");
        A("set.market_name", "ناوی مارکێت", "اسم المتجر", "Market name");
        A("set.phone", "ژمارەی مۆبایل", "رقم الهاتف", "Phone");
        A("set.address", "ناونیشان", "العنوان", "Address");
        A("set.currency", "دراو", "العملة", "Currency");
        // The label marks the tax or registration number as optional in all three languages.
        A("set.tax_number", "ژمارەی باج / تۆمار (ئارەزوومەندانە)", "الرقم الضريبي (اختياري)", "Tax / registration no. (optional)");
        A("set.printing", "پسوولە و چاپ", "الفواتير والطباعة", "Receipts & printing");
        A("set.printer", "چاپکەری پسوولە", "طابعة الفواتير", "Receipt printer");
        // Only the English label adds "(mm)". The Kurdish and Arabic texts give no unit, while
        // set.label_w and set.label_h carry the unit in all three.
        A("set.paper", "پانی کاغەز", "عرض الورق", "Paper width (mm)");
        A("set.auto_print", "دوای هەر فرۆشتنێک پسوولە چاپ بکرێت", "طباعة الفاتورة بعد كل بيع", "Print a receipt after every sale");
        A("set.receipt_logo", "لۆگۆ لە سەر پسوولە", "الشعار على الفاتورة", "Logo on receipt");
        A("set.receipt_footer", "نووسینی خوارەوەی پسوولە", "تذييل الفاتورة", "Receipt footer");
        A("set.test_print", "چاپی تاقیکردنەوە", "طباعة تجريبية", "Test print");
        A("set.test_need_sale", "بۆ تاقیکردنەوە پێویستە لانیکەم یەک فرۆشتن هەبێت.", "تحتاج إلى عملية بيع واحدة على الأقل للتجربة.", "Make at least one sale to test printing.");
        A("set.labels", "لیبڵی بارکۆد", "ملصقات الباركود", "Barcode labels");
        A("set.label_printer", "چاپکەری لیبڵ", "طابعة الملصقات", "Label printer");
        A("set.label_w", "پانی لیبڵ (mm)", "عرض الملصق (مم)", "Label width (mm)");
        A("set.label_h", "بەرزی لیبڵ (mm)", "ارتفاع الملصق (مم)", "Label height (mm)");
        A("set.stock", "کۆگا و تەرازوو", "المخزون والميزان", "Stock & scale");
        // The label describes selling when stock is zero. pos.stock_warning and err.no_stock word
        // the two outcomes a user may then see.
        A("set.allow_negative", "ڕێگەدان بە فرۆشتن کاتێک کۆگا نەماوە", "السماح بالبيع عند نفاد المخزون", "Allow selling when stock is zero");
        A("set.expiry_days", "ئاگاداری بەسەرچوون پێش (ڕۆژ)", "تنبيه الانتهاء قبل (يوم)", "Expiry warning (days before)");
        A("set.scale_enabled", "خوێندنەوەی بارکۆدی تەرازوو", "قراءة باركود الميزان", "Read weighing-scale barcodes");
        A("set.scale_prefixes", "پێشگرەکانی بارکۆدی تەرازوو", "بادئات باركود الميزان", "Scale barcode prefixes");
        A("set.scale_mode", "ناوەڕۆکی بارکۆد", "محتوى الباركود", "Barcode contains");
        A("set.scale_weight", "کێش (گرام)", "الوزن (غرام)", "Weight (grams)");
        A("set.scale_price", "نرخ", "السعر", "Price");
        // The format PP CCCCC VVVVV K has 2+5+5+1 = 13 positions, matching the 13-digit EAN-13
        // labels that hw.scales_tip names. The Latin letters stay the same in all three languages.
        A("set.scale_hint", "شێوە: PP CCCCC VVVVV K — PP پێشگر، CCCCC کۆدی تەرازوو (PLU)، VVVVV کێش یان نرخ.", "الصيغة: PP CCCCC VVVVV K — بادئة، رمز PLU، الوزن أو السعر.", "Format: PP CCCCC VVVVV K — prefix, PLU code, weight or price.");
        A("set.backup", "Backup ی خۆکار", "النسخ التلقائي", "Automatic backup");
        A("set.auto_backup", "Backup ی ڕۆژانەی خۆکار", "نسخ احتياطي يومي تلقائي", "Daily automatic backup");
        // Labels the number of automatic backups to keep. set.auto_backup names the daily backup
        // this count applies to.
        A("set.backup_keep", "ژمارەی Backup ی خۆکار کە بمێنێتەوە", "عدد النسخ التلقائية المحفوظة", "Automatic backups to keep");
        A("set.extra_backup", "فۆلدەری دووەم بۆ کۆپی Backup (USB / دیسکی تر)", "مجلد ثانٍ لنسخة إضافية (USB / قرص آخر)", "Second folder for a copy (USB / other disk)");

        // ---------------- backup ----------------
        A("backup.title", "پاراستنی داتا", "حماية البيانات", "Data protection");
        // Contains a "\n", so the text shows two lines. Slot {0} is a folder path on the first
        // line, and the count {1} and latest backup {2} are on the second.
        A("backup.info", "فۆلدەری Backup: {0}\nژمارەی Backup: {1} · دوایین: {2}", "مجلد النسخ: {0}\nعدد النسخ: {1} · الأخيرة: {2}", "Backup folder: {0}\nBackups: {1} · latest: {2}");
        A("backup.now", "Backup ی ئێستا", "نسخ الآن", "Back up now");
        A("backup.to_usb", "Backup بۆ USB / فۆلدەر", "نسخ إلى USB / مجلد", "Back up to USB / folder");
        A("backup.restore_file", "Restore لە فایل", "استعادة من ملف", "Restore from file");
        A("backup.restore", "Restore", "استعادة", "Restore");
        A("backup.open_folder", "کردنەوەی فۆلدەر", "فتح المجلد", "Open folder");
        A("backup.pick_folder", "فۆلدەر هەڵبژێرە (بۆ نموونە USB)", "اختر مجلداً (مثلاً USB)", "Choose a folder (e.g. USB)");
        // The "\n" puts the path in {0} on its own line below the success sentence. Long paths
        // then wrap separately from the message.
        A("backup.saved_to", "Backup بە سەرکەوتوویی دروست و پشکنرا:\n{0}", "تم إنشاء النسخة والتحقق منها:\n{0}", "Backup created and verified:\n{0}");
        // States that current data is replaced and that a safety copy is made first.
        // backup.kind_safety below labels that kind of copy.
        A("backup.restore_confirm", "داتای ئێستا بە داتای Backup ـەکە دەگۆڕدرێت. پێش ئەوە کۆپییەکی پارێزراو لە داتای ئێستا دروست دەکرێت. بەردەوام بیت؟", "سيتم استبدال البيانات الحالية. ستُحفظ نسخة أمان قبل ذلك. متابعة؟", "Current data will be replaced by the backup. A safety copy is made first. Continue?");
        A("backup.restored", "داتا گەڕێندرایەوە.", "تمت استعادة البيانات.", "Data restored.");
        A("backup.restored_restart", "داتا گەڕێندرایەوە. بەرنامەکە دووبارە دەکرێتەوە.", "تمت الاستعادة. سيُعاد تشغيل البرنامج.", "Data restored. ElraVan will restart.");
        A("backup.size", "قەبارە", "الحجم", "Size");
        // Three kinds of backup (automatic, manual, safety copy) share the "backup.kind_" prefix.
        // A kind name without an entry here would show as its raw key.
        A("backup.kind_auto", "خۆکار", "تلقائي", "Automatic");
        A("backup.kind_manual", "دەستی", "يدوي", "Manual");
        A("backup.kind_safety", "پارێزراو", "أمان", "Safety copy");

        // ---------------- about ----------------
        A("about.license", "مۆڵەت", "الترخيص", "License");
        A("about.licensee", "خاوەنی مۆڵەت", "صاحب الترخيص", "Licensed to");
        A("about.edition", "وەشان", "الإصدار", "Edition");
        A("about.license_id", "ژمارەی مۆڵەت", "رقم الترخيص", "License ID");
        A("about.issued", "بەرواری دەرچوون", "تاريخ الإصدار", "Issued");
        A("about.expires", "بەسەرچوون", "الانتهاء", "Expires");
        // about.perpetual and about.unlimited label the two open-ended values: an expiry that
        // never comes and a user count with no cap.
        A("about.perpetual", "هەمیشەیی", "دائم", "Perpetual");
        A("about.max_users", "ژمارەی بەکارهێنەر", "عدد المستخدمين", "Users");
        A("about.unlimited", "بێ سنوور", "غير محدود", "Unlimited");
        A("about.replace_license", "نوێکردنەوە / گۆڕینی مۆڵەت", "تجديد / تغيير الترخيص", "Renew / replace license");
        A("about.license_updated", "مۆڵەت نوێکرایەوە.", "تم تحديث الترخيص.", "License updated.");
        A("about.system", "سیستەم", "النظام", "System");
        A("about.version", "وەشانی بەرنامە", "إصدار البرنامج", "Version");
        A("about.data_folder", "فۆلدەری داتا", "مجلد البيانات", "Data folder");
        A("about.db_size", "قەبارەی داتابەیس", "حجم قاعدة البيانات", "Database size");
        A("about.open_folder", "کردنەوەی فۆلدەری بەرنامە", "فتح مجلد البرنامج", "Open program folder");
        A("about.shortcuts", "کورتەڕێگاکانی کیبۆرد", "اختصارات لوحة المفاتيح", "Keyboard shortcuts");
        // All keyboard shortcuts sit in one long string per language, joined with "·", rather than
        // one key per shortcut. Changing or adding a shortcut means editing this single text in
        // all three languages.
        A("about.shortcuts_text", "F1 فرۆشتن · F2 سکان · F4 بڕ · F6 نرخ · F7 داشکاندنی ڕیز · F8 داشکاندنی پسوولە · F9 هەڵگرتن · F10 گەڕاندنەوەی سەبەتە · F12 یان Enter (بە خانەی بەتاڵ) پارەدان · Del سڕینەوەی ڕیز · + / − زیاد و کەمکردن · Esc پاککردنەوە · 3* پێش سکان = سێ دانە · F11 شاشەی تەواو", "F1 البيع · F2 المسح · F4 الكمية · F6 السعر · F7 خصم صنف · F8 خصم الفاتورة · F9 تعليق · F10 استرجاع · F12 أو Enter (حقل فارغ) الدفع · Del حذف سطر · + / − زيادة ونقص · Esc مسح · 3* قبل المسح = ثلاث قطع · F11 ملء الشاشة", "F1 POS · F2 scan box · F4 quantity · F6 price · F7 line discount · F8 invoice discount · F9 hold · F10 resume · F12 or Enter on empty box: pay · Del remove line · + / − change qty · Esc clear · type 3* before scanning = three items · F11 full screen");

        // ---------------- sample categories ----------------
        A("cat.food", "خواردن", "مواد غذائية", "Food");
        A("cat.drinks", "خواردنەوە", "مشروبات", "Drinks");
        A("cat.dairy", "شیر و پەنیر", "ألبان وأجبان", "Dairy");
        A("cat.cleaning", "پاککەرەوە", "منظفات", "Cleaning");
        A("cat.vegetables", "سەوزە و میوە", "خضار وفواكه", "Fruit & vegetables");
        A("cat.bakery", "نانەواخانە", "مخبوزات", "Bakery");

        // ---------------- errors ----------------
        A("err.unexpected", "هەڵەیەکی چاوەڕواننەکراو ڕوویدا. وردەکاری لە فۆلدەری Logs تۆمار کرا.", "حدث خطأ غير متوقع. التفاصيل في مجلد Logs.", "An unexpected error occurred. Details were written to the Logs folder.");
        A("err.required", "تکایە خانە پێویستەکان پڕ بکەرەوە.", "يرجى تعبئة الحقول المطلوبة.", "Please fill in the required fields.");
        // One slot, {0}, holding a field name. The parallel err.invalid_number uses the same slot
        // for the field whose number failed.
        A("err.required_field", "«{0}» پێویستە.", "«{0}» مطلوب.", "“{0}” is required.");
        A("err.invalid_number", "ژمارەی «{0}» دروست نییە.", "رقم «{0}» غير صحيح.", "“{0}” is not a valid number.");
        A("err.username_taken", "ئەم ناوی بەکارهێنەرە پێشتر هەیە.", "اسم المستخدم مستخدم مسبقاً.", "This username is already taken.");
        // Repeats the four-character minimum from wiz.owner_note, with the Eastern Arabic digit ٤
        // in Kurdish. The two texts should change together.
        A("err.password_short", "وشەی نهێنی لانیکەم ٤ پیت بێت.", "كلمة المرور 4 أحرف على الأقل.", "Password must be at least 4 characters.");
        A("err.password_mismatch", "وشە نهێنییەکان وەک یەک نین.", "كلمتا المرور غير متطابقتين.", "Passwords do not match.");
        A("err.wrong_password", "وشەی نهێنی ئێستا هەڵەیە.", "كلمة المرور الحالية خاطئة.", "Current password is wrong.");
        A("err.last_owner", "ناتوانیت دوایین خاوەن لابەریت یان ناچالاکی بکەیت.", "لا يمكن إزالة آخر مالك.", "You cannot remove or disable the last owner.");
        A("err.barcode_dup", "بارکۆدی {0} دووبارەیە.", "الباركود {0} مكرر.", "Barcode {0} is repeated.");
        A("err.barcode_used", "بارکۆدی {0} بۆ کاڵایەکی تر بەکارهاتووە.", "الباركود {0} مستخدم لمنتج آخر.", "Barcode {0} belongs to another product.");
        A("err.sku_used", "کۆدی {0} بۆ کاڵایەکی تر بەکارهاتووە.", "الرمز {0} مستخدم لمنتج آخر.", "SKU {0} belongs to another product.");
        // {0} is a product name in quotes and {1} the available quantity. All three texts place
        // the quantity last, in parentheses.
        A("err.no_stock", "«{0}» بەس نییە لە کۆگا (هەیە: {1}).", "«{0}» غير كافٍ في المخزون (المتوفر: {1}).", "Not enough “{0}” in stock (available: {1}).");
        A("err.shift_open", "شیفتێک پێشتر کراوەتەوە.", "توجد وردية مفتوحة مسبقاً.", "A shift is already open.");
        A("err.no_shift", "شیفت نەکراوەتەوە. سەرەتا شیفت بکەرەوە.", "لا توجد وردية مفتوحة. افتح وردية أولاً.", "No open shift. Open a shift first.");
        A("err.cart_empty", "هیچ کاڵایەک نییە.", "لا توجد منتجات.", "No items.");
        A("err.payment_mismatch", "کۆی پارەدان لەگەڵ کۆی پسوولە یەک ناگرێتەوە.", "مجموع الدفع لا يساوي الإجمالي.", "Payment does not match the total.");
        A("err.credit_needs_customer", "بۆ فرۆشتن بە قەرز کڕیار هەڵبژێرە.", "اختر عميلاً للبيع بالآجل.", "Choose a customer for credit.");
        A("err.nothing_selected", "هیچ شتێک دیاری نەکراوە.", "لم يتم تحديد شيء.", "Nothing selected.");
        A("err.return_qty", "بڕی گەڕاندنەوەی «{0}» زیاترە لە بڕی ماوە.", "كمية إرجاع «{0}» أكبر من المتبقي.", "Return quantity of “{0}” is more than what remains.");
        A("err.amount", "بڕی پارە دروست نییە.", "المبلغ غير صحيح.", "Invalid amount.");
        A("err.has_balance", "ناتوانرێت بسڕدرێتەوە چونکە باڵانسی هەیە.", "لا يمكن الحذف لوجود رصيد.", "Cannot delete while there is a balance.");
        A("err.supplier_required", "بۆ پسوولەی قەرز دابینکەر هەڵبژێرە.", "اختر المورد للفاتورة الآجلة.", "Choose a supplier for unpaid invoices.");
        A("err.expense_closed_shift", "ئەم خەرجییە لە شیفتێکی داخراودایە و ناسڕدرێتەوە.", "هذا المصروف ضمن وردية مغلقة.", "This expense belongs to a closed shift.");
        // err.backup_verify and err.backup_invalid each take one slot for a detail text appended
        // after a colon. Get leaves that detail untranslated.
        A("err.backup_verify", "پشکنینی Backup سەرنەکەوت: {0}", "فشل التحقق من النسخة: {0}", "Backup verification failed: {0}");
        A("err.backup_invalid", "ئەم فایلە Backup ی دروستی ElraVan نییە: {0}", "هذا الملف ليس نسخة ElraVan صالحة: {0}", "This file is not a valid ElraVan backup: {0}");

        // ---------------- contact, CEO tools, demo data, settings extras ----------------
        A("about.contact", "پەیوەندی بە ElraVan", "التواصل مع ElraVan", "Contact ElraVan");
        A("about.contact_text", "بۆ پشتگیری، نوێکردنەوە و کڕینی مۆڵەت پەیوەندیمان پێوە بکە.", "للدعم والتحديثات وشراء الترخيص تواصل معنا.", "For support, updates and licenses, contact us.");
        A("act.copied_phone", "ژمارەکە کۆپی کرا.", "تم نسخ الرقم.", "Phone number copied.");
        // CEO tools use the "ceo." prefix, except owner.correction further down, which sits under
        // "owner." and must be looked up by that name.
        A("ceo.void_sale", "هەڵوەشاندنەوەی پسوولە", "إلغاء الفاتورة", "Void invoice");
        A("ceo.void_purchase", "هەڵوەشاندنەوەی پسوولەی کڕین", "إلغاء فاتورة الشراء", "Void purchase");
        A("ceo.reason", "هۆکار", "السبب", "Reason");
        // {0} is an invoice number. The text states the full effect: items return to stock and the
        // money is reversed. ceo.voided and err.already_void word what follows and a repeat
        // attempt.
        A("ceo.void_confirm", "پسوولەی {0} بە تەواوی هەڵدەوەشێتەوە: کاڵاکان دەگەڕێنەوە کۆگا و پارەکە دەگەڕێتەوە. بەردەوام بیت؟", "سيتم إلغاء الفاتورة {0} بالكامل: ترجع المواد للمخزن ويُسترد المبلغ. متابعة؟", "Invoice {0} will be fully voided: items go back to stock and the money is reversed. Continue?");
        A("ceo.voided", "هەڵوەشێنرایەوە و لە تۆماری چالاکییەکان نووسرا.", "تم الإلغاء وتسجيله في سجل النشاط.", "Voided and written to the activity log.");
        A("ceo.delete_payment", "سڕینەوەی ئەم پارەدانە (CEO)", "حذف هذه الدفعة (CEO)", "Delete this payment (CEO)");
        // {0} holds a payment amount, and the text says the balance is corrected after deletion.
        // ceo.only_payments limits this to payment lines.
        A("ceo.delete_payment_confirm", "پارەدانی {0} دەسڕدرێتەوە و باڵانس ڕاست دەکرێتەوە. بەردەوام بیت؟", "سيتم حذف الدفعة {0} وتصحيح الرصيد. متابعة؟", "The payment of {0} will be deleted and the balance corrected. Continue?");
        A("owner.correction", "ڕاستکردنەوەی خاوەن", "تصحيح المالك", "Owner correction");
        A("ceo.only_payments", "تەنها دێڕی پارەدان دەسڕدرێتەوە.", "يمكن حذف أسطر الدفعات فقط.", "Only payment lines can be deleted.");
        A("ceo.right_click_hint", "CEO: کلیکی ڕاست لەسەر پارەدان بۆ سڕینەوە", "CEO: انقر بالزر الأيمن على دفعة لحذفها", "CEO: right-click a payment to delete it");
        A("err.already_void", "ئەم پسوولەیە پێشتر هەڵوەشێنراوەتەوە.", "تم إلغاء هذه الفاتورة مسبقاً.", "This invoice is already void.");
        A("err.not_found", "نەدۆزرایەوە.", "غير موجود.", "Not found.");
        A("err.owner_only", "تەنها CEO (خاوەن) دەتوانێت ئەمە بکات.", "هذا مسموح فقط للـ CEO (المالك).", "Only the CEO (owner) can do this.");
        // The CEO account rules in err.owner_only, err.owner_locked and err.owner_name_fixed are
        // three separate messages. Each states a different restriction, so the wrong choice would
        // mislead the user.
        A("err.owner_locked", "هەژماری CEO قوفڵ کراوە؛ کەس جگە لە CEO ناتوانێت دەستکاری بکات یان لای ببات.", "حساب الـ CEO مقفل؛ لا يمكن لأحد غير الـ CEO تعديله أو حذفه.", "The CEO account is locked: nobody but the CEO can change or remove it.");
        A("err.owner_name_fixed", "ناوی CEO جێگیرە و ناگۆڕدرێت.", "اسم الـ CEO ثابت ولا يمكن تغييره.", "The CEO name is fixed and cannot be changed.");
        A("demo.add", "چەند نموونەیەک زیاد بکە بۆ ئاشنابوون", "أضف بيانات تجريبية للتعرّف على النظام", "Add sample data to get familiar");
        // States that sample data can be removed later with one click from the backup section.
        // demo.delete_confirm promises that real data is untouched.
        A("demo.add_hint", "کاڵا، کڕیار، دابینکەر، فرۆشتن و خەرجی نموونە. دواتر لە بەشی Backup بە یەک کلیک دەسڕدرێنەوە.", "منتجات وزبائن ومورد ومبيعات ومصروف تجريبية. تُحذف لاحقاً بنقرة من قسم النسخ الاحتياطي.", "Sample products, customers, a supplier, sales and an expense. Remove them later with one click in Backup.");
        A("demo.delete", "سڕینەوەی داتای نموونە", "حذف البيانات التجريبية", "Delete sample data");
        A("demo.delete_confirm", "هەموو داتا نموونەکان دەسڕدرێنەوە. داتای ڕاستەقینەت دەست لێ نادرێت. بەردەوام بیت؟", "سيتم حذف كل البيانات التجريبية فقط، ولن تُمس بياناتك الحقيقية. متابعة؟", "All sample records will be deleted. Your real data is not touched. Continue?");
        A("demo.deleted", "داتای نموونە سڕایەوە.", "تم حذف البيانات التجريبية.", "Sample data deleted.");
        A("drawer.title", "قاسەی پارە (Cash drawer)", "درج النقود", "Cash drawer");
        // Describes the drawer plugged into the receipt printer's DK port with an RJ11 cable, and
        // opening after a cash sale or by a function key.
        A("drawer.hint", "قاسە بە کێبڵی RJ11 بە پۆرتی DK ی پرێنتەری پسوولە دەبەسترێت. دوای فرۆشتنی کاش خۆکار دەکرێتەوە، یان بە F11.", "يوصل الدرج بكابل RJ11 بمنفذ DK في طابعة الإيصالات. يفتح تلقائياً بعد البيع النقدي أو بـ F11.", "The drawer plugs into the receipt printer's DK port (RJ11). It opens after a cash sale, or with F11.");
        A("drawer.enabled", "قاسەی پارە بەستراوە", "درج النقود متصل", "A cash drawer is connected");
        A("drawer.auto", "دوای فرۆشتنی کاش خۆکار بکرێتەوە", "يفتح تلقائياً بعد البيع النقدي", "Open automatically after a cash sale");
        A("drawer.pin", "پینی کردنەوە", "منفذ الفتح", "Kick pin");
        // drawer.pin2 and drawer.pin5 name the two kick pins, with pin 2 marked as the common
        // case. Kurdish writes the digits in Eastern Arabic form.
        A("drawer.pin2", "پین ٢ (زۆربەی قاسەکان)", "المنفذ 2 (أغلب الأدراج)", "Pin 2 (most drawers)");
        A("drawer.pin5", "پین ٥", "المنفذ 5", "Pin 5");
        A("drawer.test", "تاقیکردنەوەی قاسە", "اختبار الدرج", "Test drawer");
        A("drawer.opened", "قاسە کرایەوە.", "تم فتح الدرج.", "Drawer opened.");
        A("drawer.failed", "قاسە نەکرایەوە. پرێنتەر و کێبڵ بپشکنە.", "لم يُفتح الدرج. تحقق من الطابعة والكابل.", "The drawer did not open. Check the printer and cable.");
        A("drawer.no_printer", "سەرەتا پرێنتەری پسوولە لە ڕێکخستن هەڵبژێرە.", "اختر طابعة الإيصالات أولاً من الإعدادات.", "Choose the receipt printer in Settings first.");
        A("pos.drawer", "کردنەوەی قاسە", "فتح الدرج", "Open drawer");
        // The cloud-drive backup texts use the "gd." prefix. gd.every takes an hour count in {0},
        // and gd.target and gd.last take a path and a time.
        A("gd.title", "Google Drive — Backup ی خۆکار", "Google Drive — نسخ احتياطي تلقائي", "Google Drive — automatic backup");
        A("gd.hint", "بەرنامەی Google Drive for Desktop دابەزێنە و بچۆ ژوورەوە. ElraVan کۆپییەکی پشکنراو لە فۆڵدەری Drive دادەنێت و Google خۆی دەینێرێت بۆ ئینتەرنێت.", "ثبّت برنامج Google Drive for Desktop وسجّل الدخول. يحفظ ElraVan نسخة مُتحقّقاً منها في مجلد Drive ويرفعها Google تلقائياً.", "Install Google Drive for Desktop and sign in. ElraVan puts a verified copy in your Drive folder and Google uploads it.");
        A("gd.enable", "Backup ی خۆکار بۆ Google Drive", "نسخ تلقائي إلى Google Drive", "Automatic backup to Google Drive");
        A("gd.folder", "فۆڵدەری Google Drive", "مجلد Google Drive", "Google Drive folder");
        A("gd.interval", "هەر چەند جارێک", "كل", "How often");
        A("gd.every", "هەر {0} کاتژمێر جارێک", "كل {0} ساعة", "Every {0} hour(s)");
        A("gd.now", "Backup بۆ Google Drive ئێستا", "نسخ إلى Google Drive الآن", "Back up to Google Drive now");
        A("gd.pick", "فۆڵدەری My Drive هەڵبژێرە", "اختر مجلد My Drive", "Choose the My Drive folder");
        A("gd.not_found", "Google Drive for Desktop نەدۆزرایەوە. دایبەزێنە یان فۆڵدەرەکە دەستی هەڵبژێرە.", "لم يتم العثور على Google Drive for Desktop. ثبّته أو اختر المجلد يدوياً.", "Google Drive for Desktop was not found. Install it or choose the folder.");
        A("gd.target", "شوێنی پاشەکەوت: {0}", "مكان الحفظ: {0}", "Saved to: {0}");
        A("gd.last", "دوایین Backup: {0}", "آخر نسخة: {0}", "Last backup: {0}");
        A("err.gdrive_missing", "فۆڵدەری Google Drive نەدۆزرایەوە.", "لم يتم العثور على مجلد Google Drive.", "The Google Drive folder was not found.");
        // States that backups are made only on the main computer, because it holds the database.
        // net.hint describes that main-and-till setup.
        A("err.backup_on_host", "Backup تەنها لە کۆمپیوتەری سەرەکی دەکرێت (داتابەیس لەوێیە).", "النسخ الاحتياطي يتم فقط على الكمبيوتر الرئيسي (حيث قاعدة البيانات).", "Backups are made on the main computer (it holds the database).");
        A("hw.guide", "ڕێنمایی ئامێرەکان", "دليل الأجهزة", "Hardware guide");
        // The hardware guide texts use the "hw." prefix. Each device group has a title key and a
        // matching "_tip" key, such as hw.scanners and hw.scanners_tip.
        A("hw.intro", "ElraVan لەگەڵ ئامێرە ستانداردەکانی سوپەرمارکێت کار دەکات. ئەمانە مۆدێلە تاقیکراوە و باوەکانن؛ هەر ئامێرێکی هاوشێوە (USB HID یان ESC/POS) کار دەکات.", "يعمل ElraVan مع أجهزة السوبرماركت القياسية. هذه موديلات شائعة؛ وأي جهاز مماثل (USB HID أو ESC/POS) يعمل.", "ElraVan works with standard supermarket hardware. These are common models; any similar device (USB HID or ESC/POS) works.");
        A("hw.scanners", "سکانەری بارکۆد", "قارئ الباركود", "Barcode scanners");
        // States that a scanner must send Enter after each code, which is the factory default.
        // Without it, the scanned digits would sit in the box without being submitted.
        A("hw.scanners_tip", "هەموو سکانەرێکی USB (کیبۆرد / HID) بەبێ درایڤەر کار دەکات: تەنها بیبەستە و لە شاشەی POS سکان بکە. سکانەر دەبێت دوای کۆد Enter بنێرێت (ڕێکخستنی بنەڕەتی). وایەرلێس (2.4G) و بلوتوس بە دۆخی HID کار دەکەن.", "أي قارئ USB (لوحة مفاتيح / HID) يعمل بدون تعريف: وصّله وامسح في شاشة البيع. يجب أن يرسل Enter بعد الرمز (الإعداد الافتراضي). اللاسلكي والبلوتوث يعملان بوضع HID.", "Any USB scanner (keyboard / HID) works without a driver: plug it in and scan on the POS screen. It must send Enter after the code (factory default). 2.4G wireless and Bluetooth work in HID mode.");
        A("hw.printers", "پرێنتەری پسوولە (٨٠ مم / ٥٨ مم)", "طابعة الإيصالات (80 / 58 مم)", "Receipt printers (80 / 58 mm)");
        A("hw.printers_tip", "درایڤەری ویندۆزی پرێنتەرەکە دابەزێنە، پاشان لە ڕێکخستن هەڵیبژێرە و قەبارەی کاغەز دیاری بکە. USB، تۆڕ (LAN) و Wi-Fi هەموویان کار دەکەن.", "ثبّت تعريف ويندوز للطابعة ثم اخترها من الإعدادات وحدد عرض الورق. تعمل عبر USB والشبكة و Wi-Fi.", "Install the printer's Windows driver, choose it in Settings and set the paper width. USB, LAN and Wi-Fi all work.");
        A("hw.drawers", "قاسەی پارە", "درج النقود", "Cash drawers");
        // Kurdish writes 24V and pin 5 with Eastern Arabic digits. The tip repeats the pin-5
        // fallback named by drawer.pin5.
        A("hw.drawers_tip", "قاسە بە کێبڵی RJ11 بە پۆرتی DK ی پرێنتەر دەبەسترێت (فۆڵتی ٢٤V وەک پرێنتەرەکە). لە ڕێکخستن «قاسەی پارە بەستراوە» چالاک بکە و تاقی بکەرەوە. ئەگەر نەکرایەوە پینی ٥ تاقی بکەرەوە.", "يوصل الدرج بكابل RJ11 بمنفذ DK في الطابعة (24V مثل الطابعة). فعّل «درج النقود متصل» في الإعدادات واختبره. إذا لم يفتح جرّب المنفذ 5.", "The drawer connects to the printer's DK port with an RJ11 cable (24V like the printer). Enable it in Settings and test. If it does not open, try pin 5.");
        A("hw.labels", "پرێنتەری لەیبڵ و بارکۆد", "طابعة الملصقات والباركود", "Label / barcode printers");
        A("hw.labels_tip", "بۆ چاپی بارکۆدی کاڵا و نرخ. درایڤەری ویندۆز دابەزێنە و لە ڕێکخستن قەبارەی لەیبڵ (بۆ نموونە ٤٠×٣٠ مم) دیاری بکە.", "لطباعة باركود وسعر المنتج. ثبّت تعريف ويندوز وحدد حجم الملصق (مثلاً 40×30 مم) في الإعدادات.", "For product barcodes and price labels. Install the Windows driver and set the label size (e.g. 40×30 mm) in Settings.");
        A("hw.scales", "تەرازووی بارکۆددار", "موازين الباركود", "Barcode label scales");
        // The prefix range 21–28 and the format EAN-13 repeat set.scale_hint in text form. Kurdish
        // uses Eastern Arabic digits for 21–28.
        A("hw.scales_tip", "تەرازوو لەیبڵی EAN-13 بە پێشگری ٢١–٢٨ چاپ دەکات (کێش یان نرخ لەناو بارکۆددا). لە ڕێکخستن تەرازوو چالاک بکە و هەمان پێشگر و «کۆدی تەرازوو»ی کاڵا بنووسە.", "يطبع الميزان ملصق EAN-13 ببادئة 21–28 (الوزن أو السعر داخل الباركود). فعّل الميزان في الإعدادات واكتب نفس البادئة و«رمز الميزان» للمنتج.", "The scale prints EAN-13 labels with prefix 21–28 (weight or price inside the code). Enable the scale in Settings and use the same prefix and the product's scale code.");
        A("hw.screens", "کۆمپیوتەر و شاشەی تەچ", "الكمبيوتر وشاشات اللمس", "PCs and touch screens");
        A("hw.screens_tip", "ویندۆز ١٠/١١، ٤ GB RAM یان زیاتر. شاشەی تەچ بۆ هەڵبژاردنی کاڵا لە POS زۆر گونجاوە.", "ويندوز 10/11 و 4 GB RAM أو أكثر. شاشة اللمس مناسبة جداً لاختيار المنتجات في شاشة البيع.", "Windows 10/11 with 4 GB RAM or more. A touch screen is ideal for picking products on the POS.");
        A("hw.note", "تێبینی: ئامێری تایبەت بە سیستەمی تر (بۆ نموونە قاسەی USB ی تایبەت یان سکانەری دۆخی Serial/COM) پێویستی بە گۆڕینی دۆخ هەیە بۆ HID / ESC/POS. بۆ یارمەتی پەیوەندی بە ElraVan بکە.", "ملاحظة: الأجهزة الخاصة بأنظمة أخرى (مثل درج USB خاص أو قارئ بوضع COM) تحتاج تحويلها إلى وضع HID / ESC/POS. للمساعدة تواصل مع ElraVan.", "Note: devices locked to other systems (e.g. a special USB drawer or a scanner in COM mode) must be switched to HID / ESC/POS mode. Contact ElraVan for help.");
        A("login.remember", "ناو و وشەی نهێنی لەم کۆمپیوتەرە بیرت بێت", "تذكّر اسم المستخدم وكلمة المرور على هذا الجهاز", "Remember username and password on this PC");
        // The 30-second wait is literal text, written ٣٠ in Kurdish. Changing the wait means
        // editing all three texts.
        A("login.too_many", "هەوڵی هەڵە زۆر بوو. ٣٠ چرکە چاوەڕێ بکە.", "محاولات خاطئة كثيرة. انتظر 30 ثانية.", "Too many wrong attempts. Wait 30 seconds.");
        A("net.title", "چەند کۆمپیوتەر (هەمان Wi-Fi / تۆڕ)", "عدة أجهزة (نفس الـ Wi-Fi / الشبكة)", "Several computers (same Wi-Fi / network)");
        // Describes one main computer holding the database and other tills joining by IP and a
        // pairing key. net.host_hint and net.client_hint give the steps on each side.
        A("net.hint", "کۆمپیوتەرێک دەبێتە سەرەکی (داتابەیس لەوێ دەمێنێتەوە)، کاشێرەکانی تر بە IP و کلیلی جووتکردن پێیەوە دەبەسترێن. هەموو فرۆشتن و کۆگا یەکسەر یەکن.", "يكون جهاز واحد رئيسياً (فيه قاعدة البيانات)، وتتصل بقية الكاشيرات به عبر IP ومفتاح الربط. المبيعات والمخزون موحدة فوراً.", "One computer is the main one (it keeps the database); other tills connect to it with its IP and a pairing key. Sales and stock are shared instantly.");
        A("net.single", "تەنها ئەم کۆمپیوتەرە", "هذا الجهاز فقط", "This computer only");
        A("net.host", "ئەم کۆمپیوتەرە سەرەکییە (داتا بە کاشێرەکانی تر بدات)", "هذا الجهاز رئيسي (يشارك البيانات مع الكاشيرات)", "This is the main computer (shares data with other tills)");
        A("net.client", "ئەم کۆمپیوتەرە کاشێرە و بە سەرەکی دەبەسترێت", "هذا الجهاز كاشير ويتصل بالرئيسي", "This is a till connected to the main computer");
        A("net.host_hint", "ئەم IP و کلیلە لە کاشێرەکانی تر بنووسە. ئەگەر ویندۆز پرسیاری Firewall کرد «Allow» هەڵبژێرە. باشترە IP ی ئەم کۆمپیوتەرە لە ڕاوتەر جێگیر بکرێت.", "اكتب هذا الـ IP والمفتاح في الكاشيرات الأخرى. إذا سأل ويندوز عن الجدار الناري اختر «Allow». يُفضّل تثبيت IP هذا الجهاز في الراوتر.", "Type this IP and key on the other tills. If Windows asks about the firewall, choose Allow. Best: reserve this PC's IP in the router.");
        A("net.client_hint", "IP و کلیلی کۆمپیوتەری سەرەکی بنووسە (لە ڕێکخستنی ئەو کۆمپیوتەرە دیارە).", "اكتب IP ومفتاح الجهاز الرئيسي (يظهر في إعداداته).", "Enter the main computer's IP and key (shown in its Settings).");
        A("net.host_ip", "IP ی کۆمپیوتەری سەرەکی", "IP الجهاز الرئيسي", "Main computer IP");
        A("net.key", "کلیلی جووتکردن", "مفتاح الربط", "Pairing key");
        A("net.terminal", "ناوی ئەم کاشێرە", "اسم هذا الكاشير", "Name of this till");
        A("net.new_key", "کلیلی نوێ", "مفتاح جديد", "New key");
        A("net.test", "تاقیکردنەوەی پەیوەندی", "اختبار الاتصال", "Test connection");
        A("net.test_ok", "پەیوەندی سەرکەوتوو بوو: {0}", "تم الاتصال بنجاح: {0}", "Connected: {0}");
        A("net.apply", "پاشەکەوت و دووبارە کردنەوە", "حفظ وإعادة التشغيل", "Save and restart");
        A("net.restart_q", "ElraVan دادەخرێت و دووبارە دەکرێتەوە. بەردەوام بیت؟", "سيتم إغلاق ElraVan وإعادة تشغيله. متابعة؟", "ElraVan will close and start again. Continue?");
        A("net.need_ip_key", "IP و کلیل پێویستن.", "الـ IP والمفتاح مطلوبان.", "IP and key are required.");
        A("net.connected_to", "بەستراوە بە کۆمپیوتەری سەرەکی: {0}", "متصل بالجهاز الرئيسي: {0}", "Connected to main computer: {0}");
        A("net.serving", "کاشێری بەستراو: {0}", "الكاشيرات المتصلة: {0}", "Connected tills: {0}");
        // The Kurdish and Arabic texts keep the English words Yes, No and Cancel, mapping them to
        // retry, working alone and exiting. The order of the three choices is the same in every
        // language.
        A("net.retry_q", "Yes = دووبارە هەوڵ بدە · No = ئەم کۆمپیوتەرە بە تەنها کار بکات · Cancel = داخستن", "Yes = إعادة المحاولة · No = العمل على هذا الجهاز وحده · Cancel = إغلاق", "Yes = retry · No = use this computer alone · Cancel = exit");
        // {0} is a port number. web.port_busy further down uses the same slot with a suggested
        // alternative, 8091, written literally.
        A("net.server_failed", "کردنەوەی پۆرتی {0} سەرنەکەوت (لەوانەیە بەرنامەیەکی تر بەکاری بێنێت).", "تعذر فتح المنفذ {0} (قد يستخدمه برنامج آخر).", "Could not open port {0} (another program may be using it).");
        // {0} is the main computer's address and {1} an error detail, both shown after the
        // sentence. err.net_lost takes a detail in {0}.
        A("err.net_connect", "پەیوەندی بە کۆمپیوتەری سەرەکی ({0}) نەکرا: {1}", "تعذر الاتصال بالجهاز الرئيسي ({0}): {1}", "Could not reach the main computer ({0}): {1}");
        A("err.net_key", "کلیلی جووتکردن هەڵەیە.", "مفتاح الربط غير صحيح.", "Wrong pairing key.");
        // States that the two computers run different versions and must both be updated. The text
        // names the app literally in Kurdish, Arabic and English.
        A("err.net_version", "وەشانی ElraVan لەم کۆمپیوتەرە و سەرەکی جیاوازە. هەردووکیان نوێ بکەرەوە.", "إصدار ElraVan مختلف بين هذا الجهاز والرئيسي. حدّث الاثنين.", "ElraVan versions differ between this PC and the main one. Update both.");
        A("err.net_lost", "پەیوەندی بە کۆمپیوتەری سەرەکی پچڕا. تۆڕ بپشکنە و دووبارە هەوڵ بدە. ({0})", "انقطع الاتصال بالجهاز الرئيسي. تحقق من الشبكة وأعد المحاولة. ({0})", "Connection to the main computer was lost. Check the network and try again. ({0})");
        A("pos.cart", "سەبەتە", "السلة", "Cart");
        A("pos.empty_hint", "بارکۆد سکان بکە، ناو بنووسە، یان کاڵا لە لیستەکە هەڵبژێرە.", "امسح الباركود أو اكتب الاسم أو اختر من القائمة.", "Scan a barcode, type a name or pick from the list.");
        A("pos.browse", "کاڵاکان", "المنتجات", "Products");
        // The product list on the sale screen can be shown or hidden. pos.best_sellers, pos.all
        // and pos.out label its groups, and pos.no_products covers an empty group.
        A("pos.browse_hint", "پیشاندان / شاردنەوەی لیستی کاڵا بۆ هەڵبژاردن بە دەست", "إظهار / إخفاء قائمة المنتجات للاختيار اليدوي", "Show / hide the product list for picking by hand");
        A("pos.best_sellers", "زۆرترین فرۆشراو", "الأكثر مبيعاً", "Best sellers");
        A("pos.all", "هەمووی", "الكل", "All");
        A("pos.out", "نەماوە", "نفد", "Out");
        A("pos.no_products", "هیچ کاڵایەک لەم بەشەدا نییە.", "لا توجد منتجات في هذا القسم.", "No products in this group.");
        A("pos.auto_held", "هەڵگیراوی خۆکار", "معلّقة تلقائياً", "Auto-held");
        A("prod.image", "وێنەی کاڵا (ئارەزوومەندانە)", "صورة المنتج (اختياري)", "Product photo (optional)");
        // States that the photo is resized and stored in the database, and that it is optional
        // according to prod.image.
        A("prod.image_hint", "لە شاشەی POS پیشان دەدرێت. بچووک دەکرێتەوە و لە داتابەیس دەپارێزرێت.", "تظهر في شاشة البيع. تُصغّر وتُحفظ في قاعدة البيانات.", "Shown on the POS screen. It is resized and saved in the database.");
        A("prod.image_choose", "هەڵبژاردنی وێنە", "اختيار صورة", "Choose photo");
        A("prod.image_remove", "لابردن", "إزالة", "Remove");
        A("set.branding", "لۆگۆی مارکێتەکەت", "شعار متجرك", "Your market logo");
        // The logo hint recommends a transparent PNG. set.logo_reset returns to the app's own
        // logo.
        A("set.logo_hint", "ئارەزوومەندانە: لۆگۆی سوپەرمارکێتەکەت لە POS، چوونەژوورەوە و پسوولە پیشان دەدرێت. PNG ی بێ باکگراوند باشترە.", "اختياري: يظهر شعار متجرك في شاشة البيع وتسجيل الدخول والإيصال. يُفضّل PNG بدون خلفية.", "Optional: your market logo is shown on the POS, sign-in and receipt. A transparent PNG works best.");
        A("set.logo_choose", "هەڵبژاردنی لۆگۆ", "اختيار شعار", "Choose logo");
        A("set.logo_reset", "گەڕانەوە بۆ لۆگۆی ElraVan", "العودة إلى شعار ElraVan", "Back to ElraVan logo");
        A("set.security", "ئاسایش", "الأمان", "Security");
        A("set.auto_lock", "داخستنی خۆکار ئەگەر دەستکاری نەکرا", "تسجيل خروج تلقائي عند عدم الاستخدام", "Sign out automatically when idle");
        // States that an open cart is held, not lost, when the idle sign-out happens.
        // pos.auto_held labels such a cart.
        A("set.auto_lock_hint", "دوای ئەم ماوەیە بەبێ بەکارهێنان، ElraVan دەچێتەوە شاشەی چوونەژوورەوە. سەبەتەی کراوە هەڵدەگیرێت و ون نابێت.", "بعد هذه المدة دون استخدام يعود ElraVan لشاشة الدخول. تُعلّق السلة المفتوحة ولا تضيع.", "After this idle time ElraVan returns to the sign-in screen. An open cart is held, never lost.");
        A("set.lock_off", "هەرگیز", "أبداً", "Never");
        // {0} is a number of minutes, and set.lock_off labels the setting that turns the lock off.
        A("set.lock_min", "{0} خولەک", "{0} دقيقة", "{0} min");
        A("trial.active", "تاقیکردنەوەی خۆڕایی: {0} ڕۆژ ماوە. هەر کاتێک بتەوێت کلیل بنووسە.", "تجربة مجانية: متبقٍ {0} يوم. أدخل المفتاح متى شئت.", "Free trial: {0} day(s) left. Enter a key any time.");
        A("trial.continue", "بەردەوامبوون بە تاقیکردنەوە ({0} ڕۆژ)", "متابعة التجربة ({0} يوم)", "Continue trial ({0} days)");
        // The 7-day trial length is literal text, written ٧ in Kurdish. trial.active,
        // trial.continue, trial.banner and trial.short take the remaining days in {0} instead.
        A("trial.ended", "ماوەی ٧ ڕۆژی تاقیکردنەوە تەواو بوو. بۆ بەردەوامبوون کلیلی مۆڵەت پێویستە.", "انتهت مدة التجربة (7 أيام). يلزم مفتاح ترخيص للمتابعة.", "The 7-day trial has ended. A license key is needed to continue.");
        A("trial.banner", "وەشانی تاقیکردنەوە — {0} ڕۆژ ماوە. کلیک بکە بۆ چالاککردن.", "نسخة تجريبية — متبقٍ {0} يوم. انقر للتفعيل.", "Trial version — {0} day(s) left. Click to activate.");
        A("trial.short", "تاقیکردنەوە ({0} ڕۆژ ماوە)", "تجربة (متبقٍ {0} يوم)", "Trial ({0} days left)");
        A("upd.install", "دامەزراندنی نوێکردنەوە", "تثبيت تحديث", "Install update");
        A("upd.hint", "ElraVan-Setup.exe ی نوێ لە Downloads یان فۆڵدەری Updates دابنێ. پێش نوێکردنەوە پرسیارت لێ دەکرێت و Backup دەگیرێت؛ داتابەیس و داتاکان هیچیان لێ نایەت.", "ضع ElraVan-Setup.exe الجديد في Downloads أو مجلد Updates. يُطلب تأكيدك وتُؤخذ نسخة احتياطية قبل التحديث؛ قاعدة البيانات والبيانات لا تتأثر.", "Put the new ElraVan-Setup.exe in Downloads or the Updates folder. You are asked first and a backup is made; the database and data are kept.");
        // {0} is the new version and {1} the current one, each after a literal "v". upd.confirm
        // keeps the same mapping, {0} first and {1} second, in its "from {0} to {1}" wording.
        A("upd.found", "وەشانی نوێ v{0} ئامادەیە (ئێستا v{1}). ئێستا نوێ بکرێتەوە؟ سەرەتا Backup دەگیرێت و داتاکان دەپارێزرێن.", "الإصدار الجديد v{0} جاهز (الحالي v{1}). هل تريد التحديث الآن؟ تؤخذ نسخة احتياطية أولاً وتبقى البيانات.", "New version v{0} is ready (current v{1}). Update now? A backup is made first and your data is kept.");
        A("upd.confirm", "نوێکردنەوە لە v{0} بۆ v{1}. پێشتر Backup دەگیرێت، ElraVan دادەخرێت و Setup دەکرێتەوە. داتاکان دەپارێزرێن. بەردەوام بیت؟", "تحديث من v{0} إلى v{1}. تؤخذ نسخة احتياطية، يُغلق ElraVan ويفتح الإعداد. البيانات محفوظة. متابعة؟", "Update from v{0} to v{1}. A backup is made, ElraVan closes and Setup opens. Your data is kept. Continue?");
        // {0} is the Setup file's version and {1} the current one, after a "v" as in upd.found.
        // The caller passes bare version numbers.
        A("upd.not_newer", "ئەم Setup ە (v{0}) نوێتر نییە لە وەشانی ئێستا (v{1}). هەر دایبمەزرێنیت؟", "هذا الإعداد (v{0}) ليس أحدث من الحالي (v{1}). تثبيته على أي حال؟", "This Setup (v{0}) is not newer than the current version (v{1}). Install anyway?");
        A("upd.bad_file", "ئەم فایلە Setup ی ElraVan نییە.", "هذا الملف ليس إعداد ElraVan.", "This file is not a ElraVan Setup.");
        A("err.no_permission", "ئەم مافەت نییە.", "ليست لديك هذه الصلاحية.", "You do not have this permission.");
        A("err.tendered_short", "پارەی وەرگیراو لە کۆی پسوولە کەمترە.", "المبلغ المستلم أقل من الإجمالي.", "Cash received is less than the total.");
        A("err.credit_limit", "قەرزی «{0}» لە سنووری {1} تێدەپەڕێت.", "دين «{0}» يتجاوز الحد {1}.", "“{0}” would go over the credit limit of {1}.");
        // {0} is a product name. The text directs the user to set the price on the main computer,
        // tying this error to the network setup above.
        A("err.no_price", "«{0}» نرخی نییە. لە کۆمپیوتەری سەرەکی نرخی بۆ دابنێ.", "«{0}» بلا سعر. حدد سعره في الجهاز الرئيسي.", "“{0}” has no price. Set it on the main computer.");
        A("web.title", "کردنەوە بە لینک (بێ دامەزراندن)", "الفتح برابط (بدون تثبيت)", "Open by link (nothing to install)");
        // Describes other devices on the same network opening a link in a browser and working as a
        // till. The only requirement named is that this computer stays on.
        A("web.hint", "کۆمپیوتەرەکانیتر، تابلێت یان مۆبایل لە هەمان Wi-Fi ئەم لینکە لە وێبگەڕ (Chrome / Edge) دەکەنەوە و ڕاستەوخۆ دەبنە کاشێر. هیچ شتێک دامەزراندن و ڕێکخستنی ناوێت؛ تەنها ئەم کۆمپیوتەرە با کراوە بێت.", "تفتح الأجهزة الأخرى أو التابلت أو الجوال على نفس الـ Wi-Fi هذا الرابط في المتصفح (Chrome / Edge) وتعمل ككاشير مباشرة. لا حاجة لتثبيت أو إعداد؛ فقط يبقى هذا الجهاز مفتوحاً.", "Other computers, tablets or phones on the same Wi-Fi open this link in a browser (Chrome / Edge) and work as a till straight away. Nothing to install or set up — this computer just needs to be on.");
        A("web.enable", "لینک چالاک بێت", "تفعيل الرابط", "Link is on");
        A("web.copy", "کۆپیکردنی لینک", "نسخ الرابط", "Copy link");
        A("web.open", "تاقیکردنەوە لێرە", "تجربة هنا", "Try it here");
        A("web.copied", "لینک کۆپی کرا: {0}", "تم نسخ الرابط: {0}", "Link copied: {0}");
        // web.wifi holds the same text in all three languages, unlike its neighbour web.cable,
        // which is translated.
        A("web.wifi", "Wi-Fi", "Wi-Fi", "Wi-Fi");
        A("web.cable", "کێبڵ", "كابل", "Cable");
        A("web.no_network", "ئەم کۆمپیوتەرە بە هیچ Wi-Fi یان تۆڕێکەوە نەبەستراوە. سەرەتا Wi-Fi ی دووکانەکە بکەرەوە.", "هذا الجهاز غير متصل بأي Wi-Fi أو شبكة. اتصل بشبكة المتجر أولاً.", "This computer is not on any Wi-Fi or network. Connect it to the shop's Wi-Fi first.");
        A("web.running", "کار دەکات · {0} کاشێری بەستراو", "يعمل · {0} كاشير متصل", "Running · {0} till(s) connected");
        A("web.stopped", "لینک کوژاوەتەوە.", "الرابط متوقف.", "The link is off.");
        // {0} is the busy port, and 8091 is a fixed suggestion in all three texts, not a slot.
        // Changing the suggestion means editing each language.
        A("web.port_busy", "دەروازەی {0} بەکاردێت لەلایەن بەرنامەیەکی ترەوە. ژمارەیەکی تر بنووسە، بۆ نموونە 8091.", "المنفذ {0} مستخدم من برنامج آخر. اكتب رقماً آخر، مثلاً 8091.", "Port {0} is used by another program. Enter another number, for example 8091.");
        A("web.port", "دەروازە (Port)", "المنفذ (Port)", "Port");
        A("web.firewall", "ڕێگەدان لە Firewall", "السماح في جدار الحماية", "Allow in Firewall");
        A("web.firewall_hint", "ئەگەر کۆمپیوتەرەکەیتر لینکەکەی نەکردەوە، ئەم دوگمەیە دابگرە و «Yes» هەڵبژێرە (یەک جار).", "إذا لم يفتح الجهاز الآخر الرابط، اضغط هذا الزر واختر «Yes» (مرة واحدة).", "If the other computer cannot open the link, press this and choose “Yes” (once).");
        A("web.firewall_ok", "ڕێگە درا. ئێستا کۆمپیوتەرەکانیتر دەتوانن لینکەکە بکەنەوە.", "تم السماح. يمكن للأجهزة الأخرى فتح الرابط الآن.", "Allowed. The other computers can open the link now.");
        // Ends with a check mark character in every language. Fonts without that glyph would show
        // a placeholder box.
        A("web.firewall_done", "Firewall ڕێگەی داوە ✓", "جدار الحماية يسمح ✓", "Firewall allows it ✓");
        A("web.on_client", "ئەم کۆمپیوتەرە کاشێری کۆمپیوتەری سەرەکییە؛ لینک لە کۆمپیوتەری سەرەکی دروست دەکرێت.", "هذا الجهاز كاشير للجهاز الرئيسي؛ الرابط يُنشأ في الجهاز الرئيسي.", "This computer is a till of the main computer; the link is made on the main computer.");
        // The last entry registered. The QR prompt pairs with web.copy and web.open as the other
        // ways to reach the link.
        A("web.scan_qr", "بە مۆبایل یان تابلێت QR سکان بکە", "امسح رمز QR بالجوال أو التابلت", "Scan the QR with a phone or tablet");
    }
}
