/*
 * Renders text from templates in two ways. The hand-written path first collapses all whitespace
 * runs to single spaces, then scans character by character: "{...}" pieces become model property
 * values or static AppCommon members found through reflection, and "if(condition) ... else ...
 * endif" blocks render only the chosen branch by recursing into the same scanner. Failures on this
 * path become an empty string, false or an "[Error: ...]" text, not exceptions. The second path
 * compiles the template with RazorEngineCore against CustomRazorEngineTemplateBase, caches
 * compiled templates and passes the model and up to three extra items into each run.
 */
using RazorEngineCore;

using Elvavo.RxControls.Data.Entity;

using JalveTec.Common.AppCommon;

namespace JalveTec.RxComponents.C2024._01
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class RxEntityTemplateParser
    {
        /// <summary>
        /// Keyed by template text plus the model's hash code, so two models with equal hash codes
        /// share one cached result.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _templateCache = new ConcurrentDictionary<string, string>();

        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugLog(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Errors are returned as "[Error: message]" text, not thrown. The result cache is used only
        /// when asked for, since a cached text does not follow later changes to the model.
        /// </summary>
        public static string Parse(
            string template,
            object model,
            bool useCache = false)
        {
            try
            {
                // 캐시 체크 (캐시 사용 여부 확인)
                if (useCache)
                {
                    // Example: template "{Name}" with a model whose hash is 42 gives the key
                    // "{Name}_42"; a null model leaves the key ending in "_".
                    var cacheKey = $"{template}_{model?.GetHashCode()}";
                    if (_templateCache.TryGetValue(cacheKey, out string cachedResult))
                    {
                        return cachedResult;
                    }
                    var result = ParseTemplate(template, model);
                    // TryAdd keeps whatever another thread stored for the same key meanwhile; this
                    // call still returns its own result.
                    _templateCache.TryAdd(cacheKey, result);
                    return result;
                }
                else
                {
                    return ParseTemplate(template, model);
                }
            }
            catch (Exception ex)
            {
                DebugLog("Parse Error: " + ex.Message);
                return $"[Error: {ex.Message}]";
            }
        }

        private static string ParseTemplate(string template, object model)
        {
            StringBuilder result = new StringBuilder();
            int position = 0;
            // Set between '<' and '>' so that whitespace inside a tag is copied as-is.
            bool inTag = false;

            // HTML 태그 정규화
            template = Regex.Replace(template, @"\s+", " ").Trim();
            DebugLog("Template input: " + template);

            // Expressions and if-blocks move position past all they consumed; any other char
            // advances it by one. Because the regex left no two whitespace chars adjacent and
            // trimmed the ends, every remaining space passes the previous-char check below and is
            // kept.
            while (position < template.Length)
            {
                char currentChar = template[position];

                // HTML 태그 시작/종료 체크
                if (currentChar == '<')
                {
                    // '<' and '>' only switch inTag; the char itself still falls through and is
                    // appended below.
                    inTag = true;
                    DebugLog($"Tag start at position {position}: {template.Substring(position, Math.Min(20, template.Length - position))}...");
                }
                else if (currentChar == '>')
                {
                    inTag = false;
                    DebugLog($"Tag end at position {position}");
                }

                // Checked before "if(", so a '{' always starts an expression; the braces inside an
                // if condition are consumed by ParseIfBlock, which starts at "if(" before reaching
                // them.
                if (currentChar == '{')
                {
                    var (content, newPosition) = ParseExpression(template, position, model);
                    DebugLog($"Expression found: {content} (position moved from {position} to {newPosition})");
                    result.Append(content);
                    position = newPosition;
                }
                else if (position + 2 < template.Length && template.Substring(position, 3) == "if(") // "justify" 같은 낱말 속 if는 블록이 아님
                {
                    // Matches "if(" anywhere in the text, not only at a word start; the bounds
                    // check before it keeps Substring(position, 3) in range.
                    var (ifContent, newPosition) = ParseIfBlock(template, position, model);
                    DebugLog($"If block found: {ifContent} (position moved from {position} to {newPosition})");
                    result.Append(ifContent);
                    position = newPosition;
                }
                else
                {
                    // 태그 내부의 공백은 보존
                    if (inTag || !char.IsWhiteSpace(currentChar))
                    {
                        result.Append(currentChar);
                        DebugLog($"Added character at {position}: '{currentChar}' (inTag: {inTag})");
                    }
                    // 태그 외부의 연속된 공백 처리
                    else if (char.IsWhiteSpace(currentChar))
                    {
                        // 이전 문자가 공백이 아닐 때만 단일 공백 추가
                        if (position > 0 && !char.IsWhiteSpace(template[position - 1]))
                        {
                            result.Append(' ');
                            DebugLog($"Added space at {position}");
                        }
                        else
                        {
                            DebugLog($"Skipped space at {position}");
                        }
                    }
                    position++;
                }
            }

            var finalResult = result.ToString();
            DebugLog("Final result: " + finalResult);
            return finalResult;
        }

        /// <summary>
        /// Collects everything up to the next '}' as one expression, so braces cannot nest inside
        /// it. Without a closing '}' the returned position is template.Length + 1, which still ends
        /// the caller's loop. Example: at "{model:Name} x" it returns the Name value and the index
        /// of the following space.
        /// </summary>
        private static (string content, int newPosition) ParseExpression(string template, int position, object model)
        {
            position++; // '{' 건너뛰기
            StringBuilder expression = new StringBuilder();

            while (position < template.Length && template[position] != '}')
            {
                expression.Append(template[position]);
                position++;
            }
            position++; // '}' 건너뛰기

            return (EvaluateExpression(expression.ToString().Trim(), model), position);
        }

        private enum State
        {
            SearchingIf,
            ReadingCondition,
            ReadingContent
        }

        /// <summary>
        /// Finds the first ')' after "if(", then the first "endif" and the first "else" after that
        /// ')'; an else found past the endif is ignored. So a condition cannot contain ')', and the
        /// first endif closes the block even if another if-block sits inside it. Example:
        /// "if({Status}==Done)OK else NG endif" with Status "done" returns "OK" and the position
        /// just past "endif".
        /// </summary>
        private static (string result, int newPosition) ParseIfBlock(string template, int position, object model)
        {
            StringBuilder result = new StringBuilder();

            int ifStart = template.IndexOf("if(", position);
            // When a marker is missing, the rest of the template is copied unrendered and scanning
            // ends.
            if (ifStart == -1) return (template.Substring(position), template.Length);

            int conditionEnd = template.IndexOf(")", ifStart);
            if (conditionEnd == -1) return (template.Substring(position), template.Length);

            int endifPos = template.IndexOf("endif", conditionEnd);
            if (endifPos == -1) return (template.Substring(position), template.Length);

            int elsePos = template.IndexOf("else", conditionEnd);
            bool hasElse = elsePos != -1 && elsePos < endifPos;

            // 조건식 추출 및 평가
            string condition = template.Substring(ifStart + 3, conditionEnd - (ifStart + 3))
                                     .Trim('(', ')')
                                     .Trim();

            // The Substring already stops before ')', so the Trim only drops an extra leading '('
            // as in "if((x==1)".
            bool conditionResult = EvaluateCondition(condition, model);

            if (hasElse)
            {
                if (conditionResult)
                {
                    string ifBlock = template.Substring(conditionEnd + 1, elsePos - (conditionEnd + 1)).Trim();
                    // Each branch is rendered by a fresh ParseTemplate call, so expressions inside
                    // it are resolved and its inTag state starts off.
                    result.Append(ParseTemplate(ifBlock, model));
                }
                else
                {
                    string elseBlock = template.Substring(elsePos + 4, endifPos - (elsePos + 4)).Trim();
                    result.Append(ParseTemplate(elseBlock, model));
                }
            }
            else
            {
                if (conditionResult)
                {
                    string ifBlock = template.Substring(conditionEnd + 1, endifPos - (conditionEnd + 1)).Trim();
                    result.Append(ParseTemplate(ifBlock, model));
                }
            }

            // endifPos + 5 skips the five letters of "endif"; a false condition with no else
            // contributes nothing.
            return (result.ToString(), endifPos + 5);
        }

        // 새로운 조건 평가 함수
        private static bool EvaluateCondition(string condition, object model)
        {
            try
            {
                // 각 조건식에서 서로 다른 괄호 처리
                condition = condition.Trim('(', ')');
                // 연산자 확인
                bool isNotEquals = condition.Contains("!=");
                // One comparison per condition: "!=" is chosen whenever it appears anywhere,
                // otherwise "==". Values are compared as case-insensitive ordinal text. Example:
                // "{model:Qty} != '0'" with Qty 5 compares "5" with "0" and yields true.
                string op = isNotEquals ? "!=" : "==";

                // 조건식 분리
                int operatorPos = condition.IndexOf(op);
                // The operator needs text before it; when it is absent or at index 0, the whole
                // condition is evaluated as one expression and read as a boolean.
                if (operatorPos > 0)
                {
                    string leftExpr = condition.Substring(0, operatorPos).Trim();
                    string rightExpr = condition.Substring(operatorPos + op.Length).Trim();

                    // 좌변 표현식 찾기
                    if (!leftExpr.StartsWith("{")) leftExpr = "{" + leftExpr;
                    // Wrapping lets a bare left side such as "Status" be evaluated like
                    // "{Status}"; EvaluateExpression strips the braces again.
                    if (!leftExpr.EndsWith("}")) leftExpr = leftExpr + "}";

                    // 값 평가
                    string leftValue = EvaluateExpression(leftExpr, model);
                    // A right side in braces is resolved like the left; anything else is a literal
                    // with quotes, spaces and a stray '}' trimmed off.
                    string rightValue;

                    // 우변의 따옴표 제거 및 표현식 체크
                    if (rightExpr.StartsWith("{") && rightExpr.EndsWith("}"))
                    {
                        // 표현식인 경우
                        rightValue = EvaluateExpression(rightExpr, model);
                    }
                    else
                    {
                        // 리터럴 값인 경우 (따옴표 제거)
                        rightValue = rightExpr.Trim('}', ' ', '"', '\'');
                    }

                    // 비교
                    return isNotEquals
                        ? !string.Equals(leftValue, rightValue, StringComparison.OrdinalIgnoreCase)
                        : string.Equals(leftValue, rightValue, StringComparison.OrdinalIgnoreCase);
                }

                // 단순 표현식 평가
                string result = EvaluateExpression(condition, model);

                // true/false 문자열을 bool로 변환
                if (bool.TryParse(result, out bool boolResult))
                    return boolResult;

                // "true" 문자열 체크
                return result.Equals("True", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                // An exception makes the condition false, so the block renders its else branch or
                // nothing.
                DebugLog($"Error in EvaluateCondition: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Accepts "{prefix:path}" or a bare path. Splitting on ':' must give exactly two parts
        /// with a prefix of "model" or "global"; a single part is treated as a model path. An
        /// unknown prefix or an extra ':', for instance inside a global argument, gives an empty
        /// string, as do missing values and errors.
        /// </summary>
        private static string EvaluateExpression(string expression, object model)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(expression)) return "";

                expression = expression.Trim();

                // 중괄호 제거
                if (expression.StartsWith("{") && expression.EndsWith("}"))
                {
                    expression = expression.Substring(1, expression.Length - 2).Trim();
                }

                // : 기준으로 분리
                string[] parts = expression.Split(':');

                if (parts.Length == 2)
                {
                    string prefix = parts[0].Trim();
                    string path = parts[1].Trim();

                    if (prefix.Equals("model", StringComparison.OrdinalIgnoreCase))
                    {
                        return EvaluateModelPath(path, model) ?? "";
                    }
                    else if (prefix.Equals("global", StringComparison.OrdinalIgnoreCase))
                    {
                        return EvaluateGlobalPath(path) ?? "";
                    }
                }
                else if (parts.Length == 1)
                {
                    // 접두사 없이 path만 있는 경우 model 기본으로 처리
                    string path = parts[0].Trim();
                    return EvaluateModelPath(path, model) ?? "";
                }

                return "";
            }
            catch (Exception ex)
            {
                DebugLog($"Error in EvaluateExpression: {ex.Message}");
                return "";
            }
        }

        /// <summary>
        /// Resolves against static members of AppCommon: "Name" as a property, "Name(a, b)" as a
        /// method with that many string parameters, and "Name()" as a parameterless one. Arguments
        /// are split on ',' with quotes trimmed, so no argument can contain a comma. A leading
        /// "AppCommon." is dropped. Example: "AppCommon.Format('x', y)" calls Format(string,
        /// string) with "x" and "y".
        /// </summary>
        private static string? EvaluateGlobalPath(string path)
        {
            try
            {
                int parenIndex = path.IndexOf('(');
                string[] arguments = null;
                string methodName;

                if (parenIndex != -1)
                {
                    // 메서드 호출 처리
                    methodName = path.Substring(0, parenIndex).Trim();
                    string argsStr = path.Substring(parenIndex + 1, path.LastIndexOf(')') - parenIndex - 1).Trim();
                    arguments = argsStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                       .Select(arg => arg.Trim().Trim('"').Trim('\''))
                                       .ToArray();
                }
                else
                {
                    // 속성 처리
                    methodName = path.Trim();
                }

                // AppCommon 클래스 참조 해결 (네임스페이스 제거)
                var parts = methodName.Split('.');
                if (parts.Length == 2 && parts[0].Equals("AppCommon", StringComparison.OrdinalIgnoreCase))
                {
                    methodName = parts[1];
                }

                // PropertyInfo 확인
                var property = typeof(AppCommon).GetProperty(methodName);
                if (property != null)
                {
                    return property.GetValue(null)?.ToString();
                }

                // MethodInfo 확인
                var method = typeof(AppCommon).GetMethod(methodName, arguments?.Select(a => typeof(string)).ToArray());
                if (method != null)
                {
                    // A method whose return value is not a string yields null, which the caller
                    // shows as an empty string.
                    return method.Invoke(null, arguments) as string;
                }

                DebugLog($"Method or property '{methodName}' not found in AppCommon.");
                return null;
            }
            catch (Exception ex)
            {
                DebugLog($"Error in EvaluateGlobalPath: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Walks a dotted path through properties by reflection, e.g. "Customer.Name" reads
        /// model.Customer and then its Name and returns its ToString text. A null model, a missing
        /// property or a null value on the way returns null.
        /// </summary>
        private static string? EvaluateModelPath(string path, object model)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path)) return null;

                // 경로 앞뒤 공백 및 중괄호 제거
                path = path.Trim().TrimEnd('}').Trim();

                // model이 null인 경우 처리
                if (model == null) return null;

                // "Customer.Name" -> ["Customer", "Name"]
                string[] parts = path.Split('.');
                object? currentObj = model;

                foreach (var part in parts)
                {
                    // GetProperty matches names case-sensitively, so the path must use the
                    // property's exact casing.
                    var propInfo = currentObj.GetType().GetProperty(part);
                    if (propInfo == null)
                    {
                        DebugLog($"Property '{part}' not found in model of type '{currentObj.GetType().Name}'");
                        return null;
                    }

                    currentObj = propInfo.GetValue(currentObj);
                    if (currentObj == null)
                    {
                        DebugLog($"Property '{part}' is null in model of type '{model.GetType().Name}'");
                        return null;
                    }
                }

                return currentObj?.ToString();
            }
            catch (Exception ex)
            {
                DebugLog($"Error in EvaluateModelPath: {ex.Message}");
                return null;
            }
        }


        private static readonly ConcurrentDictionary<string, IRazorEngineCompiledTemplate<CustomRazorEngineTemplateBase>> _razorTemplateCache
            = new ConcurrentDictionary<string, IRazorEngineCompiledTemplate<CustomRazorEngineTemplateBase>>();

        /// <summary>
        /// Compiles on a cache miss and sets Model and Item1–Item3 on each run, so one compiled
        /// template serves any model. Compile or run errors become "[Error: message]" text. With
        /// useCache false every call compiles anew and nothing is stored.
        /// </summary>
        public static string RenderWithRazorEngine(string template, object model, bool useCache = true, object? item1 = null, object? item2 = null, object? item3 = null)
        {
            try
            {
                // 네임스페이스를 자동으로 추가
                string namespaceDeclaration = typeof(AppCommon).Namespace;
                // The @using line lets template code name types from AppCommon's namespace without
                // qualifying them.
                string modifiedTemplate = $"@using {namespaceDeclaration}\n{template}";

                var cacheKey = modifiedTemplate.GetHashCode().ToString(); // 수정된 템플릿 기준 캐시키 생성

                IRazorEngineCompiledTemplate<CustomRazorEngineTemplateBase> compiledTemplate;

                if (useCache && _razorTemplateCache.TryGetValue(cacheKey, out compiledTemplate))
                {
                    return compiledTemplate.Run(instance =>
                    {
                        instance.Model = model;
                        instance.Item1 = item1;
                        instance.Item2 = item2;
                        instance.Item3 = item3;
                    });
                }

                var engine = new RazorEngine();
                compiledTemplate = engine.Compile<CustomRazorEngineTemplateBase>(modifiedTemplate, builder =>
                {
                    // Makes AppCommon's assembly available to the compiled template code.
                    builder.AddAssemblyReference(typeof(AppCommon));
                });

                if (useCache)
                {
                    _razorTemplateCache[cacheKey] = compiledTemplate;
                }

                return compiledTemplate.Run(instance =>
                {
                    instance.Model = model;
                    instance.Item1 = item1;
                    instance.Item2 = item2;
                    instance.Item3 = item3;
                });
            }
            catch (Exception ex)
            {
                DebugLog($"RazorEngineCore Render Error: {ex.Message} template : {template} stack: {ex.StackTrace}");
                return $"[Error: {ex.Message}]";
            }
        }
    }

    /// <summary>
    /// Base type for the compiled Razor templates: Model comes from RazorEngineTemplateBase,
    /// Item1–Item3 carry the extra objects RenderWithRazorEngine passes, and GetPropValue hands
    /// property lookups to EntityHelper.
    /// </summary>
    public abstract class CustomRazorEngineTemplateBase : RazorEngineTemplateBase
    {
        /// <summary>
        /// RenderWithRazorEngine does not assign this property.
        /// </summary>
        public AppCommon AppCommon { get; set; }

        public object Item1 { get; set; }
        public object Item2 { get; set; }
        public object Item3 { get; set; }

        public object GetPropValue(object model, string propertyName)
        {
            return EntityHelper.GetPropValue(model, propertyName);
        }
    }
}
