using UIOverhaul.UI;
using UnityEngine.UIElements;

namespace UIOverhaul.Auth
{
    // The gate in front of the shell: AppShell shows it at start and reveals itself on
    // SessionManager.OnLoginSuccess. It can't be dismissed (no Escape, no backdrop, no overlay
    // manager), because behind it there is nothing to use yet.
    public class LoginScreen : ModalWindow<LoginScreen>
    {
        private TextField _email;
        private TextField _password;
        private Label _message;
        private bool _busy;

        protected override string Title => "Please sign in";

        protected override void Build(VisualElement frame)
        {
            _email = AddField(frame, "Email", "login-email");
            _password = AddField(frame, "Password", "login-password");
            _password.isPasswordField = true;
            _message = AddMessage(frame, string.Empty);
            AddButton(AddButtonRow(frame), "Sign in", SignIn, true);
            SessionManager.Instance.OnLoginSuccess += Close;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (SessionManager.Exists) SessionManager.Instance.OnLoginSuccess -= Close;
        }

        public void Show()
        {
            SetVisible(true);
            _email.Focus();
        }

        protected override void Cancel() { }

        private TextField AddField(VisualElement parent, string label, string name)
        {
            var field = new TextField(label) { name = name };
            TrackFocus(field);
            parent.Add(field);
            return field;
        }

        private void SignIn()
        {
            if (_busy) return;
            string email = (_email.value ?? string.Empty).Trim();
            string password = _password.value ?? string.Empty;
            if (email.Length == 0 || password.Length == 0)
            {
                // Refused here so an empty form never costs a round trip.
                _message.text = "Enter your email and password.";
                return;
            }

            _busy = true;
            _message.text = "Signing in...";
            SessionManager.Instance.SignIn(email, password, error =>
            {
                _busy = false;
                _message.text = error;
            });
        }
    }
}
