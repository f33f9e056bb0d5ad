/*
 * Defines text whose value is worked out on every read. Translation looks up the text and English
 * uses it as given, and both are formatted with arguments evaluated at that moment. Because
 * nothing is cached, re-raising a property after a language change is enough for a view to show
 * the new text.
 */
using System;

namespace GetText
{
    public interface ITranslatable
    {
        string Translation { get; }
        string English { get; }
    }

    public class LArgsInfo
    {
        /// <summary>
        /// The arguments handed to L.Format, in placeholder order.
        /// </summary>
        public object[] Args { get; }

        public LArgsInfo(params object[] args)
        {
            Args = args;
        }
    }

    internal class Translatable : ITranslatable
    {
        private readonly Func<string> _text;
        private readonly Func<LArgsInfo> _args;

        public Translatable(Func<string> text, Func<LArgsInfo> args)
        {
            _text = text;
            _args = args;
        }

        /// <summary>
        /// Both the text and the argument delegates run on every read. When args is null or returns
        /// null, null is passed to L.Format as the arguments.
        /// </summary>
        public string Translation => L.Format(L.Translate(_text()), _args?.Invoke()?.Args);

        /// <summary>
        /// Same formatting as Translation but skips L.Translate, so it gives the source text with
        /// its arguments filled in.
        /// </summary>
        public string English => L.Format(_text(), _args?.Invoke()?.Args);

        public override string ToString() => Translation;
    }

    public static class TranslatableExtensions
    {
        /// <summary>
        /// Wraps text that is already translated, so it is shown as it is.
        /// </summary>
        public static ITranslatable WrapAsTranslatable(this string text)
        {
            // No arguments, so the string is passed to L.Format with null arguments on each read.
            return new Translatable(() => text, null);
        }
    }
}
