// Stand-in for the PanGu word segmenter, which no registry serves: only the members
// ContainerCommoInfoSearch uses. The segmentation itself is done by jieba.NET.
using System.Collections.Generic;
using System.Linq;
using JiebaNet.Segmenter;
using PanGu.Match;

namespace PanGu
{
    public class WordAttribute
    {
        public string Word;
    }

    public class WordInfo : WordAttribute
    {
    }

    public class Segment
    {
        private static JiebaSegmenter segmenter;

        /// <summary>
        /// Loads the dictionaries once.
        /// </summary>
        public static void Init()
        {
            if (segmenter == null)
            {
                segmenter = new JiebaSegmenter();
            }
        }

        /// <summary>
        /// Splits the text into words. Empty and blank tokens (the spaces between words) are
        /// dropped. Only UnknownWordIdentify of the options is used (jieba's HMM for words not in
        /// the dictionary).
        /// </summary>
        public ICollection<WordInfo> DoSegment(string text, MatchOptions options, MatchParameter parameters)
        {
            return segmenter.Cut(text, false, options.UnknownWordIdentify)
                .Where(w => !string.IsNullOrWhiteSpace(w))
                .Select(w => new WordInfo { Word = w })
                .ToList();
        }
    }
}

namespace PanGu.Match
{
    public class MatchOptions
    {
        public bool FrequencyFirst;
        public bool FilterStopWords;
        public bool ChineseNameIdentify;
        public bool MultiDimensionality;
        public bool EnglishMultiDimensionality;
        public bool ForceSingleWord;
        public bool TraditionalChineseEnabled;
        public bool OutputSimplifiedTraditional;
        public bool UnknownWordIdentify = true;
        public bool FilterEnglish;
        public bool FilterNumeric;
        public bool IgnoreCapital;
        public bool EnglishSegment;
        public bool SynonymOutput;
        public bool WildcardOutput;
        public bool WildcardSegment;
        public bool CustomRule;

        public MatchOptions Clone()
        {
            return (MatchOptions)MemberwiseClone();
        }
    }

    public class MatchParameter
    {
        public int Redundancy;
        public int FilterEnglishLength;
        public int FilterNumericLength;

        public MatchParameter Clone()
        {
            return (MatchParameter)MemberwiseClone();
        }
    }
}

namespace PanGu.Setting
{
    public class PanGuSettings
    {
        public static readonly PanGuSettings Config = new PanGuSettings();

        public MatchOptions MatchOptions = new MatchOptions();

        public MatchParameter Parameters = new MatchParameter();
    }
}
