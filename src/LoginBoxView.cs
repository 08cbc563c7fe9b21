/*
 * Login dialog view driven by a LoginMsgRequest. Awake maps each result to its button and looks up
 * the text component of each info section. OnOpen shows only the sections that have text and only
 * the buttons listed in the request. A click closes the view before running the request's callback
 * for that result. Email and password fields write through to the request as the user types.
 * Closing hides the root, drops the listeners and publishes a MessageHiddenMsg on the default
 * dispatcher.
 */
using Nenuacho.SimpleMessenger.Scripts;
using Notification.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 登录弹窗视图
/// </summary>
public class LoginBoxView : BaseMessageBoxView
{
    /// <summary>
    /// Top-level object shown by OnOpen and hidden by OnClose.
    /// </summary>
    [SerializeField] private GameObject root;

    [SerializeField] private GameObject trialInfoSection;    // 试用信息部分
    [SerializeField] private GameObject registerInfoSection; // 注册信息部分
    [SerializeField] private GameObject loginSection;        // 登录输入部分
    [SerializeField] private GameObject bloggersInfoSection; // 博客信息部分

    [SerializeField] private Button continueButton; // 继续试用按钮
    [SerializeField] private Button websiteButton;  // 访问网站按钮
    [SerializeField] private Button closeButton;    // 关闭按钮
    [SerializeField] private Button loginButton;    // 登录/激活按钮
    [SerializeField] private Button paymentDoneButton;    // 支付完成按钮
    

    [SerializeField] private TMP_InputField emailInput;    // 邮箱输入框
    [SerializeField] private TMP_InputField passwordInput; // 密码输入框

    private TextMeshProUGUI _trialText;
    private TextMeshProUGUI _registerText;
    private TextMeshProUGUI _bloggersText;
    /// <summary>
    /// Request currently shown; null after OnOpen receives another request type, which makes the
    /// click and input handlers do nothing.
    /// </summary>
    private LoginMsgRequest _currentRequest;

    private void Awake()
    {
        ButtonMap[MessageResult.Continue] = continueButton;
        ButtonMap[MessageResult.Website] = websiteButton;
        ButtonMap[MessageResult.Close] = closeButton;
        // The login button is registered under MessageResult.Ok, so GetActiveButtons reports it as
        // Ok.
        ButtonMap[MessageResult.Ok] = loginButton;
        ButtonMap[MessageResult.PaymentDone] = paymentDoneButton;
        
        if (trialInfoSection != null)
        {
            // Passing true also finds text under inactive children, so a section that starts
            // hidden still yields its text component.
            _trialText = trialInfoSection.GetComponentInChildren<TextMeshProUGUI>(true);
        }

        if (registerInfoSection != null)
        {
            _registerText = registerInfoSection.GetComponentInChildren<TextMeshProUGUI>(true);
        }
        if (bloggersInfoSection != null)
        {
            _bloggersText = bloggersInfoSection.GetComponentInChildren<TextMeshProUGUI>(true);
        }
    }

    protected override void OnOpen(BaseMessageRequest request)
    {
        // Any other request type returns here before the root is shown or any button is touched.
        _currentRequest = request as LoginMsgRequest;
        if (_currentRequest == null)
            return;

        root.SetActive(true);

        // Null and empty texts both count as absent and hide their section.
        var hasTrialText = !string.IsNullOrEmpty(_currentRequest.TrialText);
        var hasRegisterText = !string.IsNullOrEmpty(_currentRequest.RegisterText);
        var hasBloggersText = !string.IsNullOrEmpty(_currentRequest.BloggersText);
        var hasOkButton = _currentRequest.ButtonResults.Contains(MessageResult.Ok);

        //INFO: Display Trial info
        if (_trialText != null & hasTrialText)
        {
            _trialText.text = _currentRequest.TrialText;
            trialInfoSection.SetActive(true);
        }
        else
        {
            trialInfoSection.SetActive(false);
        }

        //INFO: Display Register info
        if (_registerText != null & hasRegisterText)
        {
            _registerText.text = _currentRequest.RegisterText;
            registerInfoSection.SetActive(true);
        }
        else
        {
            registerInfoSection.SetActive(false);
        }

        //INFO: Display Bloggers's info
        if (_bloggersText != null & hasBloggersText)
        {
            _bloggersText.text = _currentRequest.BloggersText;
            bloggersInfoSection.SetActive(true);
        }
        else
        {
            bloggersInfoSection.SetActive(false);
        }
        
        // The credentials section is shown only when the request offers an Ok button.
        loginSection.SetActive(hasOkButton);

        // Hide all buttons and listeners.
        continueButton.gameObject.SetActive(false);
        websiteButton.gameObject.SetActive(false);
        closeButton.gameObject.SetActive(false);
        loginButton.gameObject.SetActive(false);
        paymentDoneButton.gameObject.SetActive(false);

        // Listeners are cleared before they are re-added, so reopening the view does not stack
        // click handlers from earlier requests.
        continueButton.onClick.RemoveAllListeners();
        websiteButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        loginButton.onClick.RemoveAllListeners();
        paymentDoneButton.onClick.RemoveAllListeners();
        
        // Set Buttons and listeners based on current request.
        if (_currentRequest.ButtonResults.Contains(MessageResult.Continue))
        {
            continueButton.gameObject.SetActive(true);
            // Each listener captures its own result, so the request receives the result of the
            // button that was pressed.
            continueButton.onClick.AddListener(() => OnButtonClick(MessageResult.Continue));
        }

        if (_currentRequest.ButtonResults.Contains(MessageResult.Website))
        {
            websiteButton.gameObject.SetActive(true);
            websiteButton.onClick.AddListener(() => OnButtonClick(MessageResult.Website));
        }

        if (_currentRequest.ButtonResults.Contains(MessageResult.Close))
        {
            closeButton.gameObject.SetActive(true);
            closeButton.onClick.AddListener(() => OnButtonClick(MessageResult.Close));
        }

        if (_currentRequest.ButtonResults.Contains(MessageResult.Ok))
        {
            loginButton.gameObject.SetActive(true);
            // Login and payment go through their own handlers, which close the view and report a
            // fixed result, like OnButtonClick.
            loginButton.onClick.AddListener(OnLogin);
        }

        if (_currentRequest.ButtonResults.Contains(MessageResult.PaymentDone))
        {
            paymentDoneButton.gameObject.SetActive(true);
            paymentDoneButton.onClick.AddListener(OnPaymentDone);
        }

        // Bind input fields
        if (emailInput != null)
        {
            // Each field is filled from the request's stored value before its listener is
            // attached, so the prefill is not written back through OnEmailChanged.
            emailInput.text = _currentRequest.GetInputValue("Email");
            emailInput.onValueChanged.AddListener(OnEmailChanged);
        }

        if (passwordInput != null)
        {
            passwordInput.text = _currentRequest.GetInputValue("Password");
            passwordInput.onValueChanged.AddListener(OnPasswordChanged);
        }

        // Unbind input fields when there is no login button
        if (!hasOkButton)
        {
            if (emailInput != null)
                emailInput.onValueChanged.RemoveAllListeners();
            if (passwordInput != null)
                passwordInput.onValueChanged.RemoveAllListeners();
        }
    }

    /// <summary>
    /// 处理支付完成
    /// </summary>
    private void OnPaymentDone()
    {
        // The view closes before the callback runs, so anything the callback opens comes after
        // this view has hidden its root.
        this.OnClose();
        _currentRequest?.ExecuteResult(MessageResult.PaymentDone);
    }

    /// <summary>
    /// 处理邮箱输入改变
    /// </summary>
    private void OnEmailChanged(string value)
    {
        // Keyed by the literal "Email", the same key OnOpen reads back when prefilling.
        _currentRequest?.SetInputValue("Email", value);
    }

    /// <summary>
    /// 处理密码输入改变
    /// </summary>
    private void OnPasswordChanged(string value)
    {
        _currentRequest?.SetInputValue("Password", value);
    }

    /// <summary>
    /// 处理登录按钮点击
    /// </summary>
    private void OnLogin()
    {
        this.OnClose();
        _currentRequest?.ExecuteResult(MessageResult.Ok);
    }

    /// <summary>
    /// 处理按钮点击
    /// </summary>
    private void OnButtonClick(MessageResult result)
    {
        this.OnClose();
        _currentRequest?.ExecuteResult(result);
    }

    /// <summary>
    /// Clears the handlers so the next OnOpen starts from its own set, then announces the hide on
    /// the dispatcher.
    /// </summary>
    protected override void OnClose()
    {
        root.SetActive(false);

        continueButton.onClick.RemoveAllListeners();
        websiteButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        loginButton.onClick.RemoveAllListeners();
        
        if (emailInput != null)
            emailInput.onValueChanged.RemoveAllListeners();
        if (passwordInput != null)
            passwordInput.onValueChanged.RemoveAllListeners();
        
        Dispatcher.Default.Pub(new MessageHiddenMsg());
    }
}
