/*
 * Modal window that shows the licence state and runs activation and deactivation. The constructor
 * stacks the controls in one column, wires the buttons, subscribes ShowState to Licence.Changed,
 * and fills everything once. ShowState recomputes every text, visibility and enabled flag from
 * LicenceConfig and Licence, so every other method only changes state and then calls it.
 * ActivateKey and DeactivateHere go through Working, which sets _working. They then pass Licence a
 * callback that clears the flag, sets the message line and calls ShowState again. Open is the way
 * in, and it disposes the dialog after it closes.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Eel.Core.Licensing;
using Grasshopper;
using Grasshopper.GUI;

namespace Eel.Gh.Licensing
{
  /// <summary>
  /// Licence status and activation.
  /// </summary>
  internal sealed class LicenceDialog : Form
  {
    readonly Label _headline;
    readonly Label _ownerCaption;
    readonly Label _owner;
    readonly Label _note;
    readonly Label _keyLabel;
    readonly FlowLayoutPanel _actions;
    readonly Label _message;
    readonly TextBox _key;
    readonly Button _activate;
    readonly Button _buy;
    readonly Button _deactivate;
    /// <summary>
    /// True from Working until the server callback runs; it blocks repeated clicks and, together
    /// with Licence.Busy, disables the inputs.
    /// </summary>
    bool _working;

    const int ContentWidth = 380;
    const string CheckoutUrl = "https://store.example/checkout/buy/CHECKOUT_ID";

    LicenceDialog()
    {
      Text = "Eel licence";
      Font = new Font("Segoe UI", 9f);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      Padding = new Padding(16, 14, 16, 12);

      // One column, so controls appear top to bottom in the order they are added.
      var layout = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill };

      _headline = new Label { AutoSize = true, Font = new Font("Segoe UI", 11f, FontStyle.Bold), Margin = new Padding(0, 0, 0, 4) };
      _ownerCaption = new Label { AutoSize = true, Text = "Licensed to", ForeColor = SystemColors.GrayText, Margin = new Padding(0, 6, 0, 0) };
      // A maximum width with zero height lets the label wrap at ContentWidth and grow downward.
      _owner = new Label { AutoSize = true, MaximumSize = new Size(ContentWidth, 0), Font = new Font("Segoe UI", 10.5f, FontStyle.Bold), Margin = new Padding(0, 0, 0, 10) };
      _note = new Label { AutoSize = true, MaximumSize = new Size(ContentWidth, 0), ForeColor = SystemColors.GrayText, Margin = new Padding(0, 0, 0, 14) };
      _keyLabel = new Label { AutoSize = true, Text = "Licence key", Margin = new Padding(0, 0, 0, 4) };
      _key = new TextBox { Width = ContentWidth, Font = new Font("Consolas", 10f), Margin = new Padding(0, 0, 0, 8) };

      _activate = new Button { Text = "Activate", AutoSize = true, Margin = new Padding(0, 0, 8, 0) };
      _buy = new Button { Text = "Buy Eel", AutoSize = true, Margin = new Padding(0) };
      _actions = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, WrapContents = false, Margin = new Padding(0) };
      _actions.Controls.Add(_activate);
      _actions.Controls.Add(_buy);

      _message = new Label { AutoSize = true, MaximumSize = new Size(ContentWidth, 0), Margin = new Padding(0, 12, 0, 12) };

      _deactivate = new Button { Text = "Deactivate this computer", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0) };
      var close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right, Margin = new Padding(0) };

      // The percent column takes all spare width, which keeps Deactivate at the left and pushes
      // Close to the right edge.
      var bottom = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Width = ContentWidth, Margin = new Padding(0) };
      bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
      bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
      bottom.Controls.Add(_deactivate, 0, 0);
      bottom.Controls.Add(close, 1, 0);

      layout.Controls.Add(_headline);
      layout.Controls.Add(_ownerCaption);
      layout.Controls.Add(_owner);
      layout.Controls.Add(_note);
      layout.Controls.Add(_keyLabel);
      layout.Controls.Add(_key);
      layout.Controls.Add(_actions);
      layout.Controls.Add(_message);
      layout.Controls.Add(bottom);
      Controls.Add(layout);

      // Enter activates the typed key; Escape or Close ends the dialog with Cancel.
      AcceptButton = _activate;
      CancelButton = close;

      _activate.Click += delegate { ActivateKey(); };
      _buy.Click += delegate { OpenCheckout(); };
      _deactivate.Click += delegate { DeactivateHere(); };

      // Licence.Changed is static, so the handler is removed on close to stop updates reaching a
      // disposed form.
      Licence.Changed += ShowState;
      FormClosed += (s, e) => Licence.Changed -= ShowState;

      ShowState();
    }

    public static void Open()
    {
      // ShowDialog blocks until the user closes the dialog, after which the using block disposes
      // it.
      using (var dialog = new LicenceDialog())
      {
        var editor = Instances.DocumentEditor;
        // Owned by the Grasshopper editor when it exists and is alive, so CenterParent centres
        // over it; otherwise the dialog opens unowned.
        if (editor != null && !editor.IsDisposed) dialog.ShowDialog(editor);
        else dialog.ShowDialog();
      }
    }

    void ShowState()
    {
      // Both Licence.Changed and the server callbacks can arrive after the form is gone.
      if (IsDisposed) return;

      bool configured = LicenceConfig.Configured;
      var kind = Licence.Status?.Kind;
      // Activated needs all three: licensing configured, a stored activation, and a Licensed or
      // CheckOverdue status. A stored activation with any other status shows key entry again.
      bool activated = configured && Licence.HasActivation && (kind == LicenceKind.Licensed || kind == LicenceKind.CheckOverdue);

      // Headline precedence: not configured first, then Licensed, then CheckOverdue, else not
      // activated.
      if (!configured) _headline.Text = "Licensing not set up";
      else if (kind == LicenceKind.Licensed) _headline.Text = "Activated";
      else if (kind == LicenceKind.CheckOverdue) _headline.Text = "Confirm your licence";
      else _headline.Text = "Not activated";

      string email = Licence.Email;
      string name = Licence.CustomerName;
      // A name of N with an email of E gives "N", a newline, then "E". An empty name, or one equal
      // to the email, gives just the email, and a null email gives an empty string.
      _owner.Text = !string.IsNullOrEmpty(name) && name != email ? name + "\n" + email : email ?? string.Empty;
      // The owner block appears only when activated and an email is known.
      _ownerCaption.Visible = _owner.Visible = activated && !string.IsNullOrEmpty(email);

      string reported = Licence.Status?.Note;
      // CheckOverdue also counts as activated, but its message is tested first so it wins. A note
      // from the server is shown only when neither case applies.
      if (!configured)
        _note.Text = "This build of Eel isn't connected to a store yet, so there is nothing to activate.";
      else if (kind == LicenceKind.CheckOverdue)
        _note.Text = "Eel hasn't been able to reach the licence server for over 30 days. Connect to the internet and it will confirm your licence by itself.";
      else if (activated)
        _note.Text = "Eel is activated on this computer. To move it to another computer, deactivate it here first.";
      else if (!string.IsNullOrEmpty(reported))
        _note.Text = reported;
      else
        _note.Text = "Paste the licence key from your receipt email to activate Eel on this computer.";

      // Key entry and the action buttons are shown only when licensing is configured and this
      // computer is not activated.
      _keyLabel.Visible = _key.Visible = _actions.Visible = configured && !activated;
      // Buy is hidden as well when no checkout address is configured.
      _buy.Visible = configured && !activated && !string.IsNullOrEmpty(LicenceConfig.CheckoutUrl);
      _deactivate.Visible = activated;

      // Inputs stay disabled while either this dialog or Licence itself has a request running.
      bool idle = !_working && !Licence.Busy;
      _key.Enabled = configured && idle;
      _activate.Enabled = configured && idle;
      _deactivate.Enabled = idle;
    }

    void ActivateKey()
    {
      // Ignores clicks while a request from this dialog is still pending.
      if (_working) return;
      Working("Contacting the licence server…");
      // A null message in the callback means success; any other text is shown as the reason.
      Licence.Activate(_key.Text, message =>
      {
        if (IsDisposed) return;
        _working = false;
        if (message == null)
        {
          // Clears the key box after a successful activation.
          _key.Clear();
          _message.Text = "Activated. Thank you for buying Eel.";
        }
        else _message.Text = message;
        // Called after _working is cleared so the controls re-enable.
        ShowState();
      });
    }

    void DeactivateHere()
    {
      if (_working) return;
      // Asks for confirmation first; anything but OK leaves the activation as it is.
      var answer = MessageBox.Show(this,
        "Deactivate Eel on this computer?\n\nYou can activate it again at any time with the same key.",
        "Eel licence", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
      if (answer != DialogResult.OK) return;

      Working("Contacting the licence server…");
      Licence.Deactivate(message =>
      {
        if (IsDisposed) return;
        _working = false;
        // A null message means success and gets the default confirmation text.
        _message.Text = message ?? "Deactivated. This computer's activation is free to use elsewhere.";
        ShowState();
      });
    }

    void OpenCheckout()
    {
      try
      {
        // UseShellExecute hands the address to the shell, which opens it in the default browser.
        Process.Start(new ProcessStartInfo(LicenceConfig.CheckoutUrl) { UseShellExecute = true });
      }
      catch
      {
        // On any failure, the address is shown as text instead.
        _message.Text = "Couldn't open a browser. The store is at " + LicenceConfig.CheckoutUrl;
      }
    }

    void Working(string text)
    {
      _working = true;
      _message.Text = text;
      // ShowState runs at once so the inputs are disabled before the request starts.
      ShowState();
    }
  }
}
