using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Lobby.License;
using Syvelio.UI;

namespace Syvelio.Lobby;

public partial class UILicenses : Control
{
    public event Action? GoBackPressed;
	
    [Export] private Button? _prevButton;
    [Export] private Button? _nextButton;
    [Export] private Button? _backButton;
    [Export] private Button? _quitButton;
    [Export] private RichTextLabel? _textContents;
    [Export] private Godot.Collections.Array<Json>? _thirdPartyLicenseJsons;

    private readonly IAppEventService? _appEventService;

    public UILicenses()
    {
        _appEventService = AppServiceLocator.Get<IAppEventService>();

        List<string> defaultLicenses = new List<string>
        {
            "Godot MIT license"
        };
        // The fixed entry comes first, so it becomes page 0. The engine's license names follow in
        // the order GetLicenseInfo returns them.
        defaultLicenses.AddRange(Engine.GetLicenseInfo().Keys.Select(v => v.AsString()));
        _defaultLicenses = defaultLicenses.AsReadOnly();
		
        List<string> copyrights = new List<string>();
        copyrights.AddRange(Engine.GetCopyrightInfo().Select(dict => dict["name"].AsString()));
        _defaultCopyrights = copyrights.AsReadOnly();

        _allLicenses = new List<string>();
    }
	
    /// <summary>
    /// This is an index into _allLicenses and starts at 0. Each button handler keeps it between 0
    /// and Count - 1.
    /// </summary>
    int currentlyViewedLicense;
    readonly IReadOnlyList<string> _defaultLicenses;
    readonly IReadOnlyList<string> _defaultCopyrights;
    readonly List<string> _allLicenses;
    /// <summary>
    /// This list stays unset until _Ready runs. UpdateLicenseText reads it, so pages can only be
    /// rendered after _Ready.
    /// </summary>
    private List<LicenseData> _thirdPartyLicenses = null!;
    
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _prevButton);
        AssertionExceptionCustom.AssertNotNull(this, _nextButton);
        AssertionExceptionCustom.AssertNotNull(this, _backButton);
        AssertionExceptionCustom.AssertNotNull(this, _quitButton);
        AssertionExceptionCustom.AssertNotNull(this, _textContents);
        
        _prevButton!.Pressed += OnPrevPressed;
        _nextButton!.Pressed += OnNextPressed;
        _backButton!.Pressed += OnBackPressed;
        _quitButton!.Pressed += OnQuitPressed;

        // The order in which titles are added here is the paging order. Duplicates are kept, so a
        // name found in two sources appears twice. Both pages show the same body, because lookup
        // is by title and takes the first match.
        _allLicenses.AddRange(_defaultLicenses);
        _thirdPartyLicenses = LoadThirdPartyLicenses();
        if (_thirdPartyLicenses.Count > 0)
        {
            foreach (var thirdPartyLicense in _thirdPartyLicenses)
            {
                _allLicenses.AddRange(thirdPartyLicense.Licenses.Keys);
            }
        }
        _allLicenses.AddRange(_defaultCopyrights);
        if (_thirdPartyLicenses.Count > 0)
        {
            foreach (var thirdPartyLicense in _thirdPartyLicenses)
            {
                _allLicenses.AddRange(thirdPartyLicense.Copyrights.Select(c => c.Name));
            }
        }

        // _allLicenses always holds at least the fixed Godot entry, so index 0 is valid here.
        UpdateLicenseText(_allLicenses);
    }

    private List<LicenseData> LoadThirdPartyLicenses()
    {
        var result = new List<LicenseData>();
        foreach (var json in _thirdPartyLicenseJsons!)
        {
            // The parsed Godot data is turned back into JSON text and deserialized with
            // System.Text.Json into LicenseData. Resources that deserialize to null are skipped.
            var licenseData = JsonSerializer.Deserialize<LicenseData>(Json.Stringify(json.Data));
            if (licenseData != null)
            {
                result.Add(licenseData);
            }
        }
        return result;
    }
	
    private void OnPrevPressed()
    {
        // This clamps at the start: on page 0, Prev leaves the index at 0 and re-renders the same
        // page.
        currentlyViewedLicense = Mathf.Max(0, currentlyViewedLicense - 1);
        UpdateLicenseText(_allLicenses);
    }
	
    private void OnNextPressed()
    {
        // This clamps at the end: with 10 titles, pressing Next on index 9 keeps it at 9.
        currentlyViewedLicense = Mathf.Min(_allLicenses.Count -1, currentlyViewedLicense + 1);
        UpdateLicenseText(_allLicenses);
    }
	
    private void UpdateLicenseText(IList<string> licenses)
    {
        string title = licenses[currentlyViewedLicense];

        string text;

        var defaultCopyright = Engine.GetCopyrightInfo()
            .FirstOrDefault(copyrightEntry =>
            {
                return copyrightEntry["name"].AsString() == title;
            });

        if (defaultCopyright != null)
        {
            var parts = defaultCopyright["parts"].AsGodotArray<Godot.Collections.Dictionary>();
            StringBuilder sb = new StringBuilder();
            foreach (var part in parts)
            {
                var files = part["files"].AsStringArray();
                var copyrights = part["copyright"].AsStringArray();
                var license = part["license"].AsString();
                BuildStringForCopyright(sb, files, copyrights, license);
            }

            sb.AppendLine();
            text = sb.ToString();
        }
        else
        {
            var thirdPartyLicense = _thirdPartyLicenses.FirstOrDefault(l => l.Copyrights.Any(c => c.Name == title));
            CopyrightInfo? thirdPartyCopyright = null;
            
            if (thirdPartyLicense != null)
            {
                thirdPartyCopyright = thirdPartyLicense.Copyrights
                    .FirstOrDefault(c => c.Name == title);
            }

            if (thirdPartyCopyright != null)
            {
                text = BuildStringForCopyrightInfo(thirdPartyCopyright);
            }
            else if (Engine.GetLicenseInfo().TryGetValue(title, out var licenseInfo))
            {
                text = licenseInfo.AsString();
            }
            else
            {
                // some libs have different copyright names than their licenses
                // so we need to search for it in the third party licenses
                var thirdPartyLicenseWithName = _thirdPartyLicenses.FirstOrDefault(l => l.Licenses.ContainsKey(title));
                if (thirdPartyLicenseWithName != null && thirdPartyLicenseWithName.Licenses.TryGetValue(title, out var thirdPartyLicenseInfo))
                {
                    text = thirdPartyLicenseInfo.Text;
                }
                else
                {
                    text = Engine.GetLicenseText();
                }
            }
        }

        SetLicenceText(title, text);
    }

    /// <summary>
    /// Clear drops the previous page. The title is written as a bold line, and Pop closes the bold
    /// before the plain body is appended.
    /// </summary>
    private void SetLicenceText(string title, string text)
    {
        _textContents!.Clear();
        _textContents!.PushBold();
        _textContents!.AppendText(title + "\n");
        _textContents!.Pop();
        _textContents!.AppendText(text);
    }
    
    private void OnBackPressed()
    {
        GoBackPressed?.Invoke();
    }

    private void OnQuitPressed()
    {
        UIDialogUtils.OnQuitPressed(_appEventService!);
    }

    private string BuildStringForCopyrightInfo(CopyrightInfo copyrightInfo)
    {
        StringBuilder sb = new StringBuilder();
        var files = copyrightInfo.Files.ToArray();
        var copyrights = copyrightInfo.Copyrights?.ToArray();
        var license = copyrightInfo.License;
        BuildStringForCopyright(sb, files, copyrights, license);
        sb.AppendLine();
        return sb.ToString();
    }

    private void BuildStringForCopyright(StringBuilder builder, string[] files, string[]? copyrights, string license)
    {
        builder.Append("Files:");
        builder.AppendLine();
        foreach (var file in files)
        {
            builder.Append("- ");
            builder.Append(file);
            builder.AppendLine();
        }
        builder.AppendLine();

        if (copyrights != null)
        {
            builder.Append("copyright:");
            builder.AppendLine();
            foreach (var copyright in copyrights)
            {
                builder.Append("- ");
                builder.Append(copyright);
                builder.AppendLine();
            }
            builder.AppendLine();
        }
        
        builder.Append("license: ");
        builder.Append(license);
        builder.AppendLine();
        builder.Append("---");
        builder.AppendLine();
    }
}
