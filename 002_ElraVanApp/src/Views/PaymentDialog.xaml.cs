/*
 * Runs a payment dialog that splits a total, held in cents, across cash, card and customer credit,
 * shows the change or the shortfall, and on confirm builds a PaymentInfo. The constructor fills
 * the quick-amount buttons and pre-fills one box according to the mode. Recalc runs on load, on
 * every amount edit after load, on each quick-amount click and again on OK, and it alone enables
 * the OK button. Ok_Click parses the boxes again and takes the cash part as whatever card and
 * credit leave uncovered.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.App.Views
{
    public partial class PaymentDialog : SdWindow
    {
        /// <summary>
        /// Amount due in cents; every split is measured against it.
        /// </summary>
        private readonly long _total;
        private readonly Customer? _customer;

        public PaymentInfo? Result { get; private set; }
        public bool PrintReceipt => PrintCheck.IsChecked == true;

        /// <param name="total">Cents</param>
        /// <param name="mode">Default mode to pre-fill: CASH | CARD | CREDIT</param>
        public PaymentDialog(long total, string mode, Customer? customer)
        {
            InitializeComponent();
            _total = total;
            _customer = customer;

            TotalText.Text = Fmt.MoneyC(total);
            CustomerText.Text = customer == null
                ? Loc.T("pos.walk_in")
                : Loc.T("pay.customer", customer.Name, Fmt.Money(customer.Balance));

            // Credit can only be entered when a customer is attached.
            CreditBox.IsEnabled = customer != null;
            PrintCheck.IsChecked = Settings.GetBool("auto_print", true);

            // Quick-amount bills near the total.
            foreach (var amount in QuickAmounts(total))
            {
                // Focusable is false so that clicking a bill leaves keyboard focus in the amount
                // box.
                var btn = new Button
                {
                    Content = amount == total ? Loc.T("pay.exact") : Fmt.Money(amount),
                    Margin = new Thickness(0, 0, 6, 6), MinWidth = 78,
                    Padding = new Thickness(10, 4, 10, 4), Focusable = false
                };
                btn.Click += (_, _) => { CashBox.Text = amount.ToString(); CashBox.CaretIndex = CashBox.Text.Length; Recalc(); };
                Bills.Children.Add(btn);
            }

            // Any mode other than CARD or CREDIT, including an unknown one, pre-fills the whole
            // total as cash.
            switch (mode)
            {
                case "CARD": CardBox.Text = total.ToString(); CashBox.Text = "0"; break;
                case "CREDIT": CreditBox.Text = total.ToString(); CashBox.Text = "0"; break;
                default: CashBox.Text = total.ToString(); break;
            }
            // Recalc is called here because Amount_Changed ignores edits until IsLoaded, so the
            // pre-fill above does not trigger it.
            Loaded += (_, _) => { CashBox.Focus(); CashBox.SelectAll(); Recalc(); };
        }

        private static System.Collections.Generic.IEnumerable<long> QuickAmounts(long total)
        {
            var set = new System.Collections.Generic.SortedSet<long> { total };
            foreach (var step in new long[] { 250, 500, 1000, 5000, 10_000, 25_000, 50_000 })
            {
                // For a total of 1234, steps 250, 500 and 1000 give 1250, 1500 and 2000, and the
                // larger steps give themselves; a rounded value equal to the total is skipped.
                var rounded = (long)System.Math.Ceiling((double)total / step) * step;
                if (rounded > total && rounded <= total + 50_000) set.Add(rounded);
            }
            // The SortedSet drops duplicate roundings and puts the exact total first; at most
            // seven of the eight candidates are kept.
            return set.Take(7);
        }

        private void Num_Preview(object s, TextCompositionEventArgs e)
            => e.Handled = !e.Text.All(c => char.IsDigit(c) || c == ',' || (c >= '\u0660' && c <= '\u0669'));

        private void Amount_Changed(object s, TextChangedEventArgs e)
        {
            if (IsLoaded) Recalc();
        }

        /// <summary>Recompute the split + change, returns whether it's payable.</summary>
        private bool Recalc()
        {
            var cash = Fmt.ParseMoney(CashBox.Text);
            var card = Fmt.ParseMoney(CardBox.Text);
            var credit = Fmt.ParseMoney(CreditBox.Text);
            // With a total of 10000, card 3000 and no credit, 7000 must come from cash; entering
            // 10000 cash shows 3000 change.
            var remainingToCover = _total - card - credit;          // cash part needed

            bool ok;
            // Card plus credit may not exceed the total, since no change is given from them.
            if (card + credit > _total)
            {
                ChangeLabel.Text = Loc.T("pay.too_much");
                ChangeText.Text = "";
                ok = false;
            }
            else if (cash >= remainingToCover)
            {
                ChangeLabel.Text = Loc.T("pay.change");
                ChangeText.Text = Fmt.MoneyC(cash - remainingToCover);
                ok = true;
            }
            else
            {
                ChangeLabel.Text = Loc.T("pay.remaining");
                ChangeText.Text = Fmt.MoneyC(remainingToCover - cash);
                ok = false;
            }

            ChangeBox.SetResourceReference(Border.BackgroundProperty,
                ok ? "SuccessSoft" : "DangerSoft");
            ChangeLabel.SetResourceReference(TextBlock.ForegroundProperty,
                ok ? "Success" : "Danger");
            ChangeText.SetResourceReference(TextBlock.ForegroundProperty,
                ok ? "Success" : "Danger");
            OkBtn.IsEnabled = ok;
            return ok;
        }

        private void Ok_Click(object s, RoutedEventArgs e)
        {
            // The boxes are validated again before the result is built.
            if (!Recalc()) return;
            var cash = Fmt.ParseMoney(CashBox.Text);
            var card = Fmt.ParseMoney(CardBox.Text);
            var credit = Fmt.ParseMoney(CreditBox.Text);
            // The cash actually kept is only what card and credit leave; the amount entered is
            // stored as Tendered.
            var cashPart = _total - card - credit;

            Result = new PaymentInfo
            {
                Cash = cashPart,
                Card = card,
                Credit = credit,
                Tendered = cash,
                Change = cash - cashPart,
                CustomerId = _customer?.Id
            };
            // Setting DialogResult closes the modal dialog and reports success.
            DialogResult = true;
        }
    }
}
