/*
 * Holds one outgoing sentence and the ordered answer patterns still awaited; the provider removes
 * each pattern from the front of Answers as a line matches it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GnssChipConversation
{
    internal record class SentenceContext
    {
        #region Properties
        internal string Sentence { get; private set; }

        public List<Regex> Answers { get; } = new();
        #endregion // Properties

        #region Methods
        public SentenceContext(string sentence, params Regex[] answers)
        {
            Sentence = sentence;
            Answers.AddRange(answers);
        }
        #endregion // Methods
    }
}
