namespace DataGenerator.Views.Generators.Base
{
    // Views of generators that edit the same properties as their family's view (found by name in BaseViewModel.GetView)

    public class BinaryDictionaryGeneratorView : DictionaryGeneratorView { }
    /// <summary>
    /// Each empty subclass exists so that a view with the generator's own name can be found; its
    /// layout comes entirely from the family base view. A new generator that reuses a family view
    /// needs a matching subclass here.
    /// </summary>
    public class BoolDictionaryGeneratorView : DictionaryGeneratorView { }
    public class DateTimeDictionaryGeneratorView : DictionaryGeneratorView { }
    public class ForeignKeyDictionaryGeneratorView : DictionaryGeneratorView { }
    public class GuidDictionaryGeneratorView : DictionaryGeneratorView { }
    public class IdentityDictionaryGeneratorView : DictionaryGeneratorView { }
    public class IntDictionaryGeneratorView : DictionaryGeneratorView { }
    public class NumericDictionaryGeneratorView : DictionaryGeneratorView { }
    public class StringDictionaryGeneratorView : DictionaryGeneratorView { }
    public class TimeDictionaryGeneratorView : DictionaryGeneratorView { }

    public class BinaryFixedValueGeneratorView : FixedValueGeneratorView { }
    public class ForeignKeyFixedValueGeneratorView : FixedValueGeneratorView { }
    public class IntFixedValueGeneratorView : FixedValueGeneratorView { }
    public class NumericFixedValueGeneratorView : FixedValueGeneratorView { }
    public class StringFixedValueGeneratorView : FixedValueGeneratorView { }

    public class BoolRandomGeneratorView : NullAndDefaultGeneratorView { }
    public class GuidRandomGeneratorView : NullAndDefaultGeneratorView { }
    public class ForeignKeyReusePkValuesGeneratorView : NullAndDefaultGeneratorView { }

    public class IntFunctionGeneratorView : FunctionGeneratorView { }

    public class DateTimeNowGeneratorView : NowGeneratorView { }
    public class TimeNowGeneratorView : NowGeneratorView { }
}
