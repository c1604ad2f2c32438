/*
 * Before an action runs, turns the page, perPage, sort and filter[...] query parameters into a
 * FetchListQuery and injects it as the action's "filters" argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using BRITELIX.Entities.Converters;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.API.Profiles;

public class FilterActionFilter: ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var queryParams = context.HttpContext.Request;
        // A missing page or perPage gives 0 and a missing sort gives null; a non-numeric page
        // makes Convert.ToInt32 throw.
        var filterList = new FetchListQuery()
        {
            Page = queryParams.Query.ContainsKey("page") ? Convert.ToInt32(queryParams.Query["page"]) : 0,
            PerPage = queryParams.Query.ContainsKey("perPage") ? Convert.ToInt32(queryParams.Query["perPage"])  : 0,
            Sort = queryParams.Query.ContainsKey("sort") ?  queryParams.Query["sort"].ToString() : null,
            Filter = new()
        };
        const string pattern = @"\[(.*?)\]";
        var jsonOptions = JsonSerializationOptions.SerializationOptions();
                
        foreach (var key in queryParams.Query.Keys.Where(i => i.StartsWith("filter", StringComparison.OrdinalIgnoreCase)))
        {
            var values = queryParams.Query[key].ToString();
            // The lazy pattern takes each bracketed text in order, e.g. "filter[status][eq]" gives
            // name "status" and operator "eq"; a third bracket is ignored.
            var matches = Regex.Matches(key, pattern);
            if (matches.Count < 2)
            {
                continue;
            }
            var name = matches[0].Groups[1].Value ?? "" ;
            var operatorValue = matches[1].Groups[1].Value ?? "";
            // The operator text is wrapped in quotes as a JSON string and deserialized into Op
            // with the shared options.
            var op = JsonSerializer.Deserialize<Op>($"\"{operatorValue}\"", options: jsonOptions);
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(operatorValue))
            {
                // TryAdd keeps the first entry for a name, so a later filter on that field is
                // dropped; repeated values arrive comma-joined.
                filterList.Filter.TryAdd(name, new Dictionary<Op, string> { {  op, values} });
            }            
        }
        context.ActionArguments["filters"] = filterList;
        base.OnActionExecuting(context);
    }
}
