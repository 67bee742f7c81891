/*
 * Generator whose values come from a user-typed C# expression in x. Roslyn compiles the expression
 * into a static method during error checking, and the method is then evaluated for x = Start,
 * Start+Step, Start+2·Step and so on. GenerateValues invokes CompiledMethod, which this class sets
 * only in TryCompileFunction, so GetErrorMessages has to have run successfully first. CurrentValue
 * carries x across calls until ClearGeneratedData resets it, and the next generation then starts
 * again from Start. Subclasses decide how results are rounded.
 */
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Details;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DataGenerator.ViewModel.Generators.Base
{
    public abstract class FunctionGeneratorViewModel<ParentVMType, TEntity> : NullAndDefaultGeneratorViewModel<ParentVMType, TEntity>
        where ParentVMType : ColumnDetailViewModel
        where TEntity : IntFunctionEntity, new()
    {
        #region Private fields
        /// <summary>
        /// These names must match the wrapper text in GetCodeToCompile because they are used to
        /// find the method after loading.
        /// </summary>
        protected const string DYNAMIC_NAMESPACE = "DynamicCodeToCompileNamespace";
        protected const string DYNAMIC_CLASS = "DynamicCodeToCompileClass";
        protected const string DYNAMIC_METHOD = "DynamicFunction";
        #endregion

        #region properties
        protected abstract double FormatValueByRounding(double newValue);
        protected MethodInfo CompiledMethod { get; set; }
        protected double? CurrentValue { get; set; }
        public override string Description => Languages.DescFunctionGenerator;
        public override string GeneratorName => Languages.genFunction;
        #endregion

        public FunctionGeneratorViewModel(ParentVMType columnDetailVM) : base(columnDetailVM)
        {
            // Defaults: an empty function, 0% null and default values, start 0 and step 1, all
            // stored as strings on the entity.
            Data.Function = string.Empty;
            Data.PercentOfNullValues = 0.ToString();
            Data.PercentOfDefaultValues = 0.ToString();
            Data.Start = 0.ToString();
            Data.Step = 1.ToString();
        }
        public override List<string> GenerateValues(int numberOfRows)
        {
            var values = new List<string>(numberOfRows);
            double step = double.Parse(Data.Step);

            if (CurrentValue == null)    // This condition can be helpful to generate a new set of data in the future.
            {
                CurrentValue = double.Parse(Data.Start);
            }

            // The index is ignored. Each time AddValues calls this, the current x is evaluated and
            // then advanced, so start 0 and step 2 give f(0), f(2), f(4).
            ValueWithKey func(int i) =>
                new ValueWithKey(GenerateNewFunctionValue(CurrentValue.Value, step));

            AddValues(values, numberOfRows, func);

            return values;
        }

        public override void ClearGeneratedData()
        {
            base.ClearGeneratedData();
            CurrentValue = null;
        }

        /// <summary>
        /// The function imposes no bound on distinct values, so the maximum int is reported.
        /// </summary>
        public override int GetNumberOfUniqueValues()
        {
            return int.MaxValue;
        }

        #region Error & Warning messages
        public override List<string> GetErrorMessages()
        {
            List<string> errors = base.GetErrorMessages();

            // Compilation is attempted only if the base checks passed, and the trial run only if
            // compilation succeeded.
            if (errors.Count == 0)
            {
                TryCompileFunction(errors);
            }
            if (errors.Count == 0)
            {
                TryRunFunction(errors);
            }
            return errors;
        }

        public override List<string> GetWarningMessages()
        {
            List<string> warnings = base.GetWarningMessages();
            // This warning is always added for function generators and names the column.
            warnings.Add(string.Format(Messages.WarningFunctionGenerator, Column.Name));
            return warnings;
        }
        #endregion

        private string GenerateNewFunctionValue(double x, double step)
        {
            // The method is static, so the target is null; the boxed result is unboxed to double.
            double y = (double)CompiledMethod.Invoke(null, new object[] { x });
            // x advances after the call, so the first value uses Start itself.
            CurrentValue += step;
            double valueAsDouble = FormatValueByRounding(y);
            return valueAsDouble.ToString();
        }
        private void TryRunFunction(List<string> errors)
        {
            try
            {
                // Trial evaluation at Start. Any exception from parsing or invoking is reported as
                // one error message.
                double x = double.Parse(Data.Start);
                CompiledMethod.Invoke(null, new object[] { x });
            }
            catch (Exception)
            {
                errors.Add(string.Format(Messages.ErrorFunctionGeneratorCouldNotRunForStartValue, Column.Name));
            }
        }
        private void TryCompileFunction(List<string> errors)
        {
            try
            {
                // Any failure, including the diagnostics exception from
                // ValidateCompiledCodeErrors, becomes a generic error; the diagnostic text is
                // discarded.
                string codeToCompile = GetCodeToCompile();
                CompiledMethod = CompileAndGetMethod(codeToCompile);
            }
            catch (Exception)
            {
                errors.Add(string.Format(Messages.ErrorFunctionGeneratorCouldNotCompile, Column.Name));
            }
        }

        private string GetCodeToCompile()
        {
            // The user text is spliced in as the return expression, so it must be one
            // double-valued expression in x, such as "Math.Sin(x) * 10".
            string codeToCompile = @"
                using System;

                namespace DynamicCodeToCompileNamespace
                {
                    public class DynamicCodeToCompileClass
                    {
                        public static double DynamicFunction(double x)
                        {
                            return " + Data.Function + @";
                        }
                    }
                }";
            return codeToCompile;
        }

        private MethodInfo CompileAndGetMethod(string codeToCompile)
        {
            // The assembly gets a random name and references only the core library that defines
            // object, so the expression can use only types from there.
            CSharpCompilation compilation = CSharpCompilation.Create(
                Path.GetRandomFileName(),
                new[] { CSharpSyntaxTree.ParseText(codeToCompile) },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using (MemoryStream assemblyStream = new MemoryStream())
            {
                // The emit result is checked before loading, so failed code is never loaded.
                EmitResult codeCompilerResult = compilation.Emit(assemblyStream);
                ValidateCompiledCodeErrors(codeCompilerResult);
                string fullClassName = DYNAMIC_NAMESPACE + "." + DYNAMIC_CLASS;
                // Loads the emitted bytes and finds the wrapper class and method by their fixed
                // names.
                return Assembly.Load(assemblyStream.ToArray()).GetType(fullClassName).GetMethod(DYNAMIC_METHOD);
            }
        }

        private void ValidateCompiledCodeErrors(EmitResult results)
        {
            // Only error-severity diagnostics are collected into the exception message; warnings
            // are ignored.
            if (!results.Success)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Diagnostic error in results.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
                {
                    sb.AppendLine(String.Format("Error ({0}): {1}", error.Id, error.GetMessage()));
                }
                throw new InvalidOperationException(sb.ToString());
            }
        }

        #region Validations

        public override string this[string columnName]
        {
            get
            {
                // Start and Step must parse as doubles, and Function must be at least one
                // character long.
                if (columnName == "Start")
                    return Check(columnName).Double();
                if (columnName == "Step")
                    return Check(columnName).Double();
                if (columnName == "Function")
                    return Check(columnName).Length(1);

                return base[columnName];
            }
        }
        #endregion
    }
}
