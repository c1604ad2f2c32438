using System.Net;
using System.Text.RegularExpressions;

namespace BRITELIX.SimpleIdentityProvider.Helpers;

/// <summary>
/// Renders the EJS page templates: &lt;%= name %&gt; writes the HTML-escaped value, &lt;%- name %&gt; the raw value
/// </summary>
public static class EjsTemplateHelper
{
    private static readonly Regex _tag = new(@"<%([=-])\s*([A-Za-z_][A-Za-z0-9_]*)\s*%>", RegexOptions.Compiled);

    public static string RenderEjs(string templateFilePath, IDictionary<string, string> values)
    {
        var template = File.ReadAllText(templateFilePath);

        return _tag.Replace(template, match =>
        {
            values.TryGetValue(match.Groups[2].Value, out var value);
            return match.Groups[1].Value == "=" ? WebUtility.HtmlEncode(value ?? string.Empty) : value ?? string.Empty;
        });
    }
}
