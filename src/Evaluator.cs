using System;
using System.CodeDom.Compiler;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace CyvaRia
{
    /// <summary>
    /// Evaluator lets you evaluate user expressions (like those typed in a calculator).
    /// </summary>
    /// <remarks>
    /// If the expression can not be evaluated, Evaluate or EvaluateNumber methods will throw an exception.
    /// </remarks>
    public class Evaluator : IDisposable
    {
        /// <summary>
        /// Also used as the output assembly name, but only the value present when the constructor
        /// runs.
        /// </summary>
        private string className = "Evaluated";
        /// <summary>
        /// Gets/sets the name of the class that will be used for evaluations.
        /// Useful if evaluations must be done in multi-thread environment.
        /// </summary>
        public string ClassName {
            get { return className;  }
            // Changing this after construction renames the generated class only. OutputAssembly
            // keeps the name it was given in the constructor.
            set { className = value; }
        }

        private const string methodName = "MemMethod";

        /// <summary>
        /// Constructor
        /// </summary>
        public Evaluator()
        {
            cscp = new CSharpCodeProvider();
            options = new CompilerParameters();
            options.GenerateInMemory = true;
            options.GenerateExecutable = false;
            options.IncludeDebugInformation = false;
            // Set once from ClassName's value at construction time.
            options.OutputAssembly = ClassName;
        }

        /// <summary>
        /// Prepares the expression for many evaluation sequences.
        /// </summary>
        /// <remarks>
        /// If this method is called at least once, 'Evaluate' and 'EvaluateNumber' will not work.
        /// </remarks>
        /// <param name="returnType">The type of the object returned from the code</param>
        /// <param name="source">The method body; its arguments are available in the array 'x'</param>
        public void Prepare(string returnType, string source)
        {
            // source becomes the whole method body, so it needs its own return statement.
            // Arguments are read from the object array x.
            StringBuilder codeSb = new StringBuilder();
            codeSb.AppendFormat(
                @"using System;
                                          public class {0}
                                          {{
                                             public {1} {2}(object[] x)
                                             {{
                                                {3}
                                             }}
                                          }}"
                , ClassName, returnType, methodName, source);

            // Each call compiles and loads a new in-memory assembly, which stays loaded for the
            // life of the application domain.
            CompilerResults cr = cscp.CompileAssemblyFromSource(options, new String[] { codeSb.ToString() });
            if (cr.Errors.HasErrors)
            {
                StringBuilder errorsSb = new StringBuilder();
                // The exception text holds the generated source between new lines, followed by one
                // line per compiler error.
                errorsSb.AppendFormat("{0}{1}{0}", Environment.NewLine, codeSb.ToString());
                foreach (CompilerError err in cr.Errors)
                {
                    errorsSb.AppendFormat("{0}{1}", err.ErrorText, Environment.NewLine);
                }
                throw new Exception(errorsSb.ToString());
            }

            Type compiledClass = cr.CompiledAssembly.GetType(ClassName);
            methodInfo = compiledClass.GetMethod(methodName);
            // The instance and method are kept so EvalPrepared can call them repeatedly without
            // recompiling.
            instance = Activator.CreateInstance(compiledClass);
        }

        /// <summary>
        /// param is wrapped as the single argument x. Without the wrapping, Invoke would treat its
        /// elements as separate arguments. The result must unbox or cast to exactly T, or an
        /// InvalidCastException is thrown.
        /// </summary>
        public T EvalPrepared<T>(object[] param)
        {
            if (instance == null || methodInfo == null)
                throw new ArgumentNullException("Must call Prepare before EvalPrepared");

            return (T)methodInfo.Invoke(instance, new object[] { param });
        }

        /// <summary>
        /// Evaluates a 'returnType' expression to a .NET object.
        /// </summary>
        /// <param name="returnType">The type of the object returned from the expression</param>
        /// <param name="source">The expression like: 1 + 1, Math.Pow(2,2), "a" + "b", true || false </param>
        public T Evaluate<T>(string returnType, string source)
        {
            // source is inserted as the method body, so a bare expression such as "1 + 1" does not
            // compile without "return ...;".
            StringBuilder codeSb = new StringBuilder();
            codeSb.AppendFormat(
                @"using System;
                                          public class {0}
                                          {{
                                             public {1} {2}()
                                             {{
                                                {3}
                                             }}
                                          }}"
                , ClassName, returnType, methodName, source);

            CompilerResults cr = cscp.CompileAssemblyFromSource(options, new String[] { codeSb.ToString() });
            if (cr.Errors.HasErrors)
            {
                StringBuilder errorsSb = new StringBuilder();
                errorsSb.AppendFormat("{0}{1}{0}", Environment.NewLine, codeSb.ToString());
                foreach (CompilerError err in cr.Errors)
                {
                    errorsSb.AppendFormat("{0}{1}", err.ErrorText, Environment.NewLine);
                }
                throw new Exception(errorsSb.ToString());
            }

            Type compiledClass = cr.CompiledAssembly.GetType(ClassName);
            MethodInfo methodInfo = compiledClass.GetMethod(methodName);

            // A new instance is created for every call, and no state is kept between evaluations.
            return (T)methodInfo.Invoke(Activator.CreateInstance(compiledClass), null);
        }

        /// <summary>
        /// Evaluates a 'string' expression to a string object.
        /// </summary>
        /// <remarks>
        /// Use the Evaluate&lt;T&gt; method to evaluate expressions other then strings.
        /// Use EvaluateNumber to evaluate numerical expressions.
        /// </remarks>
        /// <param name="source">The method body returning a string</param>
        public string Evaluate(string source)
        {
            return Evaluate<string>("string", source);
        }

        /// <summary>
        /// Evaluates an expression to a numerical representation to a string
        /// </summary>
        /// <remarks>
        /// Use this method to evaluate numeric expressions, for example mathematical expressions.
        /// Only numbers, arithmetic operators, parentheses, commas and members of Math are accepted,
        /// so the text cannot run other code.
        /// </remarks>
        /// <param name="source">The numeric expression</param>
        public string EvaluateNumber(string source)
        {
            // An empty expression gives "0". Only whitespace, digits, ". , + - * / % ( )" and
            // "Math.<name>" are accepted. "Math.Pow(2, 10) / 4" gives "256", while "7 / 2" gives
            // "3" because both operands are integers.
            if (source == "")
                return "0";
            else if (!Regex.IsMatch(source, @"^([\s\d.,+\-*/%()]|Math\.\w+)*$"))
                throw new ArgumentException("Not a numeric expression: " + source);
            else
                return Evaluate(string.Format("return System.Convert.ToString({0});", source));
        }

        #region IDisposable Members
        public void Dispose()
        {
            // This disposes only the compiler provider. Assemblies that were already compiled stay
            // loaded.
            cscp.Dispose();
        }
        #endregion

        #region Private variables
        private CSharpCodeProvider cscp;
        private CompilerParameters options;

        private object instance;
        private MethodInfo methodInfo;
        #endregion
    }
}
