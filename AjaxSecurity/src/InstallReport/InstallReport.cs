/*
 * Builds the page with one StringBuilder in a fixed order: a header table of product, date and
 * system info, then every checklist step with its items, then every error step. Steps are split by
 * type with OfType. Checklist and error entries therefore keep their own relative order, but
 * errors always come after all checklist steps, whatever their place in Steps. Nothing is written
 * to disk; the caller gets the string.
 */
using System.Linq;
using System.Net;
using System.Text;

namespace AjaxSecurity.InstallReport
{
    /// <summary>
    /// Renders a report as one self-contained HTML page (styles inline, no outside assets).
    /// All text from the report is HTML-encoded.
    /// </summary>
    public static class InstallReport
    {
        public static string Render(InstallationReport report)
        {
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>Installation Report - ")
                .Append(Encode(report.ProductId)).Append("</title>\n<style>\n")
                .Append("body{font-family:Arial,sans-serif;margin:20px;color:#222}")
                .Append(".step{border:1px solid #ccc;border-radius:4px;margin:10px 0;padding:8px}")
                .Append(".ok{color:#2e7d32}.fail{color:#c62828}.sev{color:#8a6d00}")
                .Append("table{border-collapse:collapse}td{padding:2px 10px 2px 0}\n")
                .Append("</style>\n</head>\n<body>\n");

            html.Append("<h1>Installation Report</h1>\n<table>\n");
            Row(html, "Product", report.ProductId);
            // A 24-hour, zero-padded date and time. It comes from code, not report text, but Row
            // encodes it like any other value.
            Row(html, "Date", report.InstallationDate.ToString("yyyy-MM-dd HH:mm:ss"));
            // Without system info, the four rows are left out rather than shown empty.
            if (report.ProgramSystemInfo != null)
            {
                Row(html, "Runtime", report.ProgramSystemInfo.Runtime);
                Row(html, "Program slot", report.ProgramSystemInfo.ProgramSlot);
                Row(html, "Device platform", report.ProgramSystemInfo.DevicePlatform);
                Row(html, "Hardware", report.ProgramSystemInfo.Hardware);
            }
            html.Append("</table>\n<h2>Steps</h2>\n");

            // Entries of any other step type are not shown in this section.
            foreach (var step in report.Steps.OfType<ChecklistStep>())
            {
                html.Append("<div class=\"step\">\n<h3>").Append(Encode(step.Title)).Append(' ')
                    .Append(step.Successful ? "<span class=\"ok\">[Successful]</span>" : "<span class=\"fail\">[Not successful]</span>")
                    .Append("</h3>\n<p>").Append(Encode(step.Notes)).Append("</p>\n<ul>\n");
                foreach (var item in step.Items)
                {
                    html.Append("<li>").Append(item.Completed ? "<span class=\"ok\">&#10004;</span> " : "<span class=\"fail\">&#10008;</span> ")
                        .Append(Encode(item.Description));
                    // Severity.None is left out. Any other level is written by its enum name in
                    // brackets.
                    if (item.Severity != Severity.None)
                    {
                        html.Append(" <span class=\"sev\">(").Append(item.Severity).Append(")</span>");
                    }
                    if (!string.IsNullOrEmpty(item.Link))
                    {
                        // The same encoded link is both the href and the visible text.
                        html.Append(" <a href=\"").Append(Encode(item.Link)).Append("\">").Append(Encode(item.Link)).Append("</a>");
                    }
                    html.Append("</li>\n");
                }
                html.Append("</ul>\n</div>\n");
            }

            var errors = report.Steps.OfType<ErrorStep>().ToList();
            html.Append("<h2>Errors</h2>\n");
            // An empty error list still gets its heading, with "None" under it.
            if (errors.Count == 0)
            {
                html.Append("<p>None</p>\n");
            }
            foreach (var error in errors)
            {
                html.Append("<div class=\"step\">\n<h3 class=\"fail\">").Append(Encode(error.Title))
                    .Append(" (").Append(error.Severity).Append(")</h3>\n");
                if (!string.IsNullOrEmpty(error.Message))
                {
                    html.Append("<p>").Append(Encode(error.Message)).Append("</p>\n");
                }
                // Only the exception's type name and message are shown, for example "IOException:
                // …", never its stack trace.
                if (error.Exception != null)
                {
                    html.Append("<p>").Append(Encode(error.Exception.GetType().Name + ": " + error.Exception.Message)).Append("</p>\n");
                }
                html.Append("</div>\n");
            }

            html.Append("</body>\n</html>\n");
            return html.ToString();
        }

        private static void Row(StringBuilder html, string name, string value)
        {
            // The label is written unencoded, and every caller here passes a fixed literal. The
            // value is encoded.
            html.Append("<tr><td><b>").Append(name).Append("</b></td><td>").Append(Encode(value)).Append("</td></tr>\n");
        }

        private static string Encode(string text)
        {
            // Null becomes an empty string, so a missing title, note or value renders blank.
            return WebUtility.HtmlEncode(text ?? "");
        }
    }
}
