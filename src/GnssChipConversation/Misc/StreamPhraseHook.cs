/*
 * Watches for a fixed phrase in a character stream fed to Hook one character at a time; Hook
 * returns true on the character that completes the phrase, then matching starts over.
 */
using System;

namespace GnssChipConversation.Misc;

internal class StreamPhraseHook
{
    private readonly string _phrase;
    private int _current;

    public StreamPhraseHook(string phrase)
    {
        _phrase = phrase;
    }

    public bool Hook(char c)
    {
        // An empty phrase throws on the first call, since position 0 is already past its end.
        if(_current >= _phrase.Length)
        {
            throw new InvalidOperationException("Current position is beyond end of phrase");
        }
        bool matched = false;
        if (_phrase[_current] == c)
        {
            if(!(matched = ++_current == _phrase.Length))
            {
                return matched;
            }
        }
        _current = 0;
        return matched;
    }
}
