/*
 * Models a questionnaire, its questions and its layouts so they can be read from XML and from
 * JSON. Questionnaire.ReadXml takes in its whole element, turns each Question element found under
 * it into a Question through Question.ReadXml, and keys the results by ID. Each Question in turn
 * fills its custom answers, per-language values and answers from its own element. On the JSON
 * path, converters attached by attribute turn arrays into the same dictionaries, and
 * JsonFinishSetup then derives FontColor and links each question to its questionnaire. Patient
 * answers come from the attached PatientQuestionnaire, looked up by question ID, so it has to be
 * set before ReadXml or JsonFinishSetup runs for the questions to receive them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Linq;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.Questionnaire
{
    #region Questionnaire

    /// <summary>
    /// Questions is keyed by question ID. It stays null until ReadXml, the JSON converter or a
    /// caller assigns it, because the constructors never create it.
    /// </summary>
    public class Questionnaire : IXmlSerializable
    {
        #region Attributes

        [XmlAttribute]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute]
        [JsonProperty("OldID")]
        public string OldID { get; set; }

        [XmlAttribute]
        [JsonProperty("Description")]
        public string Description { get; set; }

        [XmlAttribute]
        [JsonProperty("Name")]
        public string Name { get; set; }

        [XmlAttribute]
        [JsonProperty("Treatment")]
        public bool Treatment { get; set; }

        [XmlAttribute]
        [JsonProperty("ShowIn")]
        public bool ShowIn { get; set; }

        [XmlAttribute]
        [JsonProperty("Deleted")]
        public bool Deleted { get; set; }

        [XmlAttribute]
        [JsonProperty("Dirty")]
        public bool Dirty { get; set; }

        [XmlAttribute]
        [JsonProperty("ExistsInDatabase")]
        public bool ExistsInDatabase { get; set; }

        [XmlAttribute]
        [JsonProperty("LayoutDate")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime LayoutDate { get; set; }

        [XmlAttribute]
        [JsonProperty("CreationDateTime")]
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime CreationDateTime { get; set; }

        [XmlAttribute]
        [JsonProperty("Questions")]
        [JsonConverter(typeof(DataModel.Questionnaire.QuestionsListToDictionaryConverter))]
        public Dictionary<string, Question> Questions { get; set; }

        /// <summary>
        /// ReadXml does not read this. It is set by the constructor that takes a saved
        /// questionnaire, or by callers, and it supplies the per-question patient answers.
        /// </summary>
        [XmlAttribute]
        public PatientQuestionnaire PatientQuestionnaire { get; set; }

        #endregion

        #region Must Implements

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Any exception ends the rest of the read and goes to ExceptionHandler. Values set
            // before it keep their values, and Questions may be left partly filled.
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                OldID = SerializationHelpers.GetAttributeStr("OldID", reader);
                Description = SerializationHelpers.GetAttributeStr("Description", reader);
                Name = SerializationHelpers.GetAttributeStr("Name", reader);
                Treatment = SerializationHelpers.GetAttributeBool("Treatment", reader);
                ShowIn = SerializationHelpers.GetAttributeBool("ShowIn", reader);
                Deleted = SerializationHelpers.GetAttributeBool("Deleted", reader);
                Dirty = SerializationHelpers.GetAttributeBool("Dirty", reader);
                ExistsInDatabase = SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);

                //Need to inspect this node to find out the inner nodes, then need to loop each inner node and try reading xml
                //parts of the inner node because we need to de-serialize each of them into specific objects.
                List<XElement> questions = ((XNode.ReadFrom(reader) as XElement).Descendants(XName.Get("Question", "http://www.lanririx.com")).ToList());
                // ReadFrom above took in this whole element and left the reader after it.
                // Descendants then finds Question elements in the shared namespace at any depth,
                // not only direct children.
                Questions = new Dictionary<string, Question>();
                foreach (var item in questions)
                {
                    Question question = SerializationHelpers.DeserializeObjectFromXElement<Question>(item, "http://www.lanririx.com");
                    // Failed deserializations are dropped, and for a repeated ID the first
                    // question wins. A null ID makes ContainsKey throw, which ends the loop
                    // through the catch.
                    if (question != null && !Questions.ContainsKey(question.ID))
                    {
                        // This yields null unless PatientQuestionnaire was already set on this
                        // instance before ReadXml was called.
                        question.PatientAnswers = this.GetPatientAnswersForQuestionID(question.ID);
                        question.ParentQuestionnaire = this;
                        Questions.Add(question.ID, question);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This theoretically should set the patient answers for a specified question
        /// in a questionnaire.
        /// </summary>
        /// <param name="question_id"></param>
        /// <param name="patient_answers"></param>
        public void SetPatientAnswersForQuestionID(string question_id, Dictionary<string, PatientAnswer> patient_answers)
        {
            // With no PatientQuestionnaire or no answer map the call does nothing. Only the map
            // changes, so later GetPatientAnswersForQuestionID calls see the new answers, but a
            // Question that already holds a PatientAnswers dictionary keeps the old one.
            if (PatientQuestionnaire != null && PatientQuestionnaire.PatientAnswers != null)
            {
                //So Two things. When the user opens the questionnaire
                //the first time, this should be null, so we need to check
                //if they have set the patient answers. Second, we need to either
                //add or replace this element in the dictionary.
                PatientQuestionnaire.PatientAnswers[question_id] = patient_answers;
            }
        }

        /// <summary>
        /// This will retrieve the patient answers for a question id.
        /// </summary>
        /// <param name="questionID">The question ID to get</param>
        /// <returns>Collection of responses</returns>
        public Dictionary<string, PatientAnswer> GetPatientAnswersForQuestionID(string questionID)
        {
            //Instead of iterating through every single question, PA, question each time,
            //we can just simply do a look up here for the question ID that the question
            //would have had for it's answers
            if (PatientQuestionnaire != null && PatientQuestionnaire.PatientAnswers != null)
            {
                // The stored dictionary itself is returned, so edits made through a question's
                // PatientAnswers also appear in PatientQuestionnaire. A null questionID makes
                // ContainsKey throw.
                if (PatientQuestionnaire.PatientAnswers.ContainsKey(questionID))
                    return PatientQuestionnaire.PatientAnswers[questionID];
                else
                    return null;
            }

            return null;
        }

        /// <summary>
        /// Returns a new list, so sorting never reorders the dictionary. The list is empty when
        /// Questions is null or has no entries.
        /// </summary>
        public List<Question> GetQuestionsInOrder()
        {
            var orderedQuestions = new List<Question>();
            if (Questions != null)
            {
                orderedQuestions.AddRange(Questions.Values.ToList());

                if (orderedQuestions.Count > 0)
                {
                    // Ascending by TabOrder: questions with TabOrder 3, 1, 2 come out as 1, 2, 3.
                    // List.Sort is not stable, so questions with equal TabOrder have no fixed
                    // order relative to each other.
                    orderedQuestions.Sort((Question firstQuestion, Question nextQuestion) =>
                    {
                        return firstQuestion.TabOrder.CompareTo(nextQuestion.TabOrder);
                    });
                }
            }

            return orderedQuestions;
        }

        #endregion

        #region Constructors

        public Questionnaire()
            : base()
        {
        }

        /// <summary>
        /// Creates a questionnaire for the given id and layout date.
        /// </summary>
        public Questionnaire(string id, DateTime layoutDate)
            : this()
        {
            // CreationDateTime takes the local clock time. Questions and PatientQuestionnaire stay
            // null.
            this.ID = id;
            this.LayoutDate = layoutDate;
            this.CreationDateTime = DateTime.Now;
        }

        /// <summary>
        /// Builds a questionnaire from a saved questionnaire
        /// </summary>
        /// <param name="savedQuestionnaire"></param>
        public Questionnaire(DataModel.Questionnaire.PatientQuestionnaire savedQuestionnaire)
            : this(savedQuestionnaire.QuestionnaireID, savedQuestionnaire.DateCreated)
        {
            // The chained constructor already set ID and LayoutDate from the saved record and
            // CreationDateTime to now. CreationDateTime is overwritten here, so both dates equal
            // DateCreated. A null savedQuestionnaire throws before this body runs.
            this.PatientQuestionnaire = savedQuestionnaire;
            this.CreationDateTime = savedQuestionnaire.DateCreated;
        }

        /// <summary>
        /// Finishes the questions after JSON deserialization, because FontColor is ignored by
        /// Json.NET and is never filled otherwise. Call it after PatientQuestionnaire is assigned,
        /// or every question with an ID gets null PatientAnswers.
        /// </summary>
        public void JsonFinishSetup()
        {
            if (this.Questions != null && this.Questions.Values != null)
            {
                foreach(var q in this.Questions.Values)
                {
                    int fontColor = 0;
                    if (!string.IsNullOrEmpty(q.FontColorStr))
                    {
                        // TryParse writes 0 when it fails, so a bad string acts like an empty one:
                        // "255" gives 255, while "#FF" or "12.5" give 0.
                        int.TryParse(q.FontColorStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out fontColor);
                    }

                    q.FontColor = fontColor;

                    //Now get the Patient Answers based on the Question ID from this questionnaire
                    if (!string.IsNullOrEmpty(q.ID))
                    {
                        // A question with an empty ID keeps whatever PatientAnswers the JSON gave
                        // it.
                        q.PatientAnswers = this.GetPatientAnswersForQuestionID(q.ID);
                    }

                    //And set the parent questionnaire too!
                    q.ParentQuestionnaire = this;
                }
            }
        }
        #endregion
    }

    #region Converter

    /// <summary>
    /// Converts between a JSON array of questions and the ID-keyed dictionary used by
    /// Questionnaire.Questions.
    /// </summary>
    public class QuestionsListToDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Json.NET does not call CanConvert for converters applied through a JsonConverter
            // attribute, so this converter works only on the properties that name it.
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Dictionary<string, Question> dict = new Dictionary<string, Question>();
            List<Question> list = serializer.Deserialize<List<Question>>(reader);
            if (list == null || list.Count == 0)
                return dict;

            // Example: elements with IDs a, a and an empty ID yield one entry, because the second
            // a is a repeat and the empty ID is skipped. A null element in the array makes cell.ID
            // throw.
            foreach (var cell in list)
            {
                // Make sure id not empty or already in dictionary, add to dictionary
                if (!string.IsNullOrEmpty(cell.ID) && !dict.ContainsKey(cell.ID))
                {
                    dict.Add(cell.ID, cell);
                }
            }

            return dict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null dictionary is written as an empty array, so it reads back as an empty
            // dictionary, not null. The order of the array follows dictionary enumeration.
            Dictionary<string, Question> dict = (Dictionary<string, Question>)value;
            List<Question> list = new List<Question>();
            if (value == null)
            {
                serializer.Serialize(writer, list);
                return;
            }

            foreach (var item in dict.Values)
            {
                list.Add(item);
            }

            serializer.Serialize(writer, list);
        }
    }

    #endregion

    #endregion

    #region Question

    /// <summary>
    /// Answers are indexed by Answer.ID. KeyedCollection throws ArgumentException on a repeated ID,
    /// and it keeps items with a null ID in order without indexing them.
    /// </summary>
    public class IndexedAnswerDictionary : System.Collections.ObjectModel.KeyedCollection<string, Answer>
    {
        protected override string GetKeyForItem(Answer item)
        {
            return item.ID;
        }
    }

    /// <summary>
    /// One questionnaire item, covering layout, font, age and gender rules, answer options,
    /// per-language values and the patient's saved answers. The XML and JSON readers fill the font
    /// color in different ways, as described below.
    /// </summary>
    public class Question : IXmlSerializable
    {
        #region Attributes

        [XmlAttribute]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute]
        [JsonProperty("OldID")]
        public string OldID { get; set; }

        [XmlAttribute]
        [JsonProperty("ParentQuestionID")]
        public string ParentQuestionID { get; set; }

        [XmlAttribute]
        [JsonProperty("QuestionnaireID")]
        public string QuestionnaireID { get; set; }

        /// <summary>
        /// ReadXml reads this too and stores it upper-cased. On the JSON path it keeps the case it
        /// was given.
        /// </summary>
        [JsonProperty("FontStyle")]
        public string FontStyle { get; set; }

        /// <summary>
        /// ReadXml does not read FontSize, and JSON ignores it.
        /// </summary>
        [XmlAttribute]
        [JsonIgnore]
        public string FontSize { get; set; }

        /// <summary>
        /// The raw color text as it comes from JSON. JsonFinishSetup parses it into FontColor.
        /// </summary>
        [JsonProperty("FontColor")]
        public string FontColorStr { get; set; }

        /// <summary>
        /// Filled by int.Parse in ReadXml or from FontColorStr by JsonFinishSetup, and 0 when no
        /// color is given.
        /// </summary>
        [JsonIgnore]
        public int FontColor { get; set; }

        [XmlAttribute]
        [JsonProperty("TextJustification")]
        public string TextJustification { get; set; }

        [XmlAttribute]
        [JsonProperty("Required")]
        public bool Required { get; set; }

        /// <summary>
        /// A case-insensitive substring test: a FontStyle of "Bold Italic" makes both Bold and
        /// Italic true, and any text containing BOLD counts.
        /// </summary>
        public bool Bold
        {
            get { return (!string.IsNullOrEmpty(FontStyle) && FontStyle.ToUpper().Contains("BOLD")); }
        }

        public bool Italic
        {
            get { return (!string.IsNullOrEmpty(FontStyle) && FontStyle.ToUpper().Contains("ITALIC")); }
        }

        public bool Underline
        {
            get { return (!string.IsNullOrEmpty(FontStyle) && FontStyle.ToUpper().Contains("UNDERLINE")); }
        }

        [XmlAttribute]
        [JsonProperty("Deleted")]
        public bool Deleted { get; set; }

        [XmlAttribute]
        [JsonProperty("Dirty")]
        public bool Dirty { get; set; }

        [XmlAttribute]
        [JsonProperty("ExistsInDatabase")]
        public bool ExistsInDatabase { get; set; }

        [XmlAttribute]
        [JsonProperty("MinAge")]
        public int MinAge { get; set; }

        [XmlAttribute]
        [JsonProperty("MaxAge")]
        public int MaxAge { get; set; }

        [XmlAttribute]
        [JsonProperty("Index")]
        public int Index { get; set; }

        /// <summary>
        /// TabOrder is the sort key for Questionnaire.GetQuestionsInOrder.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("TabOrder")]
        public int TabOrder { get; set; }

        [XmlAttribute]
        [JsonProperty("ControlTop")]
        public decimal ControlTop { get; set; }

        [XmlAttribute]
        [JsonProperty("ControlLeft")]
        public decimal ControlLeft { get; set; }

        [XmlAttribute]
        [JsonProperty("ControlWidth")]
        public decimal ControlWidth { get; set; }

        [XmlAttribute]
        [JsonProperty("ControlHeight")]
        public decimal ControlHeight { get; set; }

        [XmlAttribute]
        [JsonProperty("ColumnWidth")]
        public decimal ColumnWidth { get; set; }

        [XmlAttribute]
        [JsonProperty("SplitterDistance")]
        public decimal SplitterDistance { get; set; }

        [XmlAttribute]
        [JsonProperty("ControlType")]
        public eQuestionnaireControlType ControlType { get; set; }

        [XmlAttribute]
        [JsonProperty("AppliesToGender")]
        public eToGender AppliesToGender { get; set; }

        [XmlAttribute]
        [JsonProperty("MapToField")]
        public eMapToField MapToField { get; set; }

        [XmlAttribute]
        [JsonProperty("Orientation")]
        public eOrientation Orientation { get; set; }

        [XmlAttribute]
        [JsonProperty("CustomAnswers")]
        [JsonConverter(typeof(DataModel.Questionnaire.CustomAnswerListToDictionaryConverter))]
        public Dictionary<string, CustomAnswer> CustomAnswers { get; set; }

        [XmlAttribute]
        [JsonProperty("QuestionValues")]
        [JsonConverter(typeof(DataModel.Questionnaire.QuestionValuesListToDictionaryConverter))]
        public Dictionary<string, QuestionValue> QuestionValues { get; set; }

        // Gets derived from the patient's questionnaire object, patient's saved answers to this Question
        [XmlAttribute]
        [JsonProperty("PatientAnswers")]
        public Dictionary<string, PatientAnswer> PatientAnswers { get; set; }

        /// <summary>
        /// Indexed by answer ID through IndexedAnswerDictionary.
        /// </summary>
        [XmlAttribute]
        [JsonProperty("Answers")]
        [JsonConverter(typeof(DataModel.Questionnaire.AnswersListToIndexedAnswerDictionaryConverter))]
        public IndexedAnswerDictionary Answers { get; set; }

        /// <summary>
        /// A back-reference set by Questionnaire.ReadXml and JsonFinishSetup. It stays null until
        /// one of them runs.
        /// </summary>
        public Questionnaire ParentQuestionnaire { get; set; }
        #endregion

        #region Must Implements

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Any exception stops the read here. A FontColor that int.Parse rejects, for example,
            // leaves every later attribute at its default and the three child collections
            // unassigned.
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                OldID = SerializationHelpers.GetAttributeStr("OldID", reader);
                ParentQuestionID = SerializationHelpers.GetAttributeStr("ParentQuestionID", reader);
                QuestionnaireID = SerializationHelpers.GetAttributeStr("QuestionnaireID", reader);
                FontStyle = SerializationHelpers.GetAttributeStr("FontStyle", reader).ToUpper();
                string fontColor = SerializationHelpers.GetAttributeStr("FontColor", reader);
                if (!string.IsNullOrEmpty(fontColor))
                    FontColor = int.Parse(fontColor);
                // TextJustification is stored upper-cased, like FontStyle.
                TextJustification = SerializationHelpers.GetAttributeStr("TextJustification", reader).ToUpper();
                Required = SerializationHelpers.GetAttributeBool("Required", reader);
                Deleted = SerializationHelpers.GetAttributeBool("Deleted", reader);
                ExistsInDatabase = SerializationHelpers.GetAttributeBool("ExistsInDatabase", reader);
                Dirty = SerializationHelpers.GetAttributeBool("Dirty", reader);
                MinAge = SerializationHelpers.GetAttributeInt("MinAge", reader);
                MaxAge = SerializationHelpers.GetAttributeInt("MaxAge", reader);
                Index = SerializationHelpers.GetAttributeInt("Index", reader);
                TabOrder = SerializationHelpers.GetAttributeInt("TabOrder", reader);
                ControlTop = SerializationHelpers.GetAttributeDec("ControlTop", reader);
                ControlLeft = SerializationHelpers.GetAttributeDec("ControlLeft", reader);
                ControlWidth = SerializationHelpers.GetAttributeDec("ControlWidth", reader);
                ControlHeight = SerializationHelpers.GetAttributeDec("ControlHeight", reader);
                ColumnWidth = SerializationHelpers.GetAttributeDec("ColumnWidth", reader);
                SplitterDistance = SerializationHelpers.GetAttributeDec("SplitterDistance", reader);
                ControlType = SerializationHelpers.GetAttributeEnum<eQuestionnaireControlType>("ControlType", reader);
                AppliesToGender = SerializationHelpers.GetAttributeEnum<eToGender>("AppliesToGender", reader);
                MapToField = SerializationHelpers.GetAttributeEnum<eMapToField>("MapToField", reader);
                Orientation = SerializationHelpers.GetAttributeEnum<eOrientation>("Orientation", reader);

                //Need to inspect this node to find out the inner nodes, then need to loop each inner node and try reading xml
                //parts of the inner node because we need to de-serialize each of them into specific objects.
                XElement node = (XNode.ReadFrom(reader) as XElement);

                // ReadFrom took in the whole element, so the three searches below run on the
                // in-memory copy. Each uses Descendants and so matches at any depth.
                List<XElement> customAnswers = (node.Descendants(XName.Get("CustomAnswer", "http://www.lanririx.com")).ToList());
                CustomAnswers = new Dictionary<string, CustomAnswer>();
                foreach (var item in customAnswers)
                {
                    CustomAnswer ca = SerializationHelpers.DeserializeObjectFromXElement<CustomAnswer>(item, "http://www.lanririx.com");
                    // Custom answers are keyed by AnswerID. Empty IDs are dropped, and for a
                    // repeated ID the first one wins.
                    if (ca != null && !string.IsNullOrEmpty(ca.AnswerID) && !CustomAnswers.ContainsKey(ca.AnswerID))
                    {
                        CustomAnswers.Add(ca.AnswerID, ca);
                    }
                }

                List<XElement> questionValues = (node.Descendants(XName.Get("QuestionValue", "http://www.lanririx.com")).ToList());
                QuestionValues = new Dictionary<string, QuestionValue>();
                foreach (var item in questionValues)
                {
                    QuestionValue qv = SerializationHelpers.DeserializeObjectFromXElement<QuestionValue>(item, "http://www.lanririx.com");
                    // Values are keyed by LanguageStyleID, the key GetQuestionValue looks up.
                    // Empty style IDs are dropped, and for a repeat the first one wins.
                    if (qv != null && !string.IsNullOrEmpty(qv.LanguageStyleID) && !QuestionValues.ContainsKey(qv.LanguageStyleID))
                    {
                        QuestionValues.Add(qv.LanguageStyleID, qv);
                    }
                }

                List<XElement> answers = (node.Descendants(XName.Get("Answer", "http://www.lanririx.com")).ToList());
                Answers = new IndexedAnswerDictionary();
                foreach (var item in answers)
                {
                    Answer ans = SerializationHelpers.DeserializeObjectFromXElement<Answer>(item, "http://www.lanririx.com");
                    // Unlike the two loops above, repeats are not filtered here. A second answer
                    // with the same ID throws from Add, which ends the read through the catch.
                    if (ans != null)
                    {
                        this.Answers.Add(ans);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns the value for styleID, or else the first style in LanguageStyleCache order that
        /// this question has a value for. Example: if styleID B is missing, the cache order is A
        /// then C, and there is a value only for C, the result is C's value. Returns null when
        /// nothing matches. QuestionValues must be set and styleID must not be null, or ContainsKey
        /// throws.
        /// </summary>
        public QuestionValue GetQuestionValue(string styleID)
        {
            if (QuestionValues.ContainsKey(styleID))
            {
                return QuestionValues[styleID];
            }

            var languageStyles = LanguageStyleCache.GetLanguageStyles();
            for (int i = 0; i < languageStyles.Count; i++)
            {
                if (QuestionValues.ContainsKey(languageStyles[i].ID))
                {
                    return QuestionValues[languageStyles[i].ID];
                }
            }

            return null;
        }

        #endregion

        #region Constructors

        public Question()
            : base()
        {
        }

        #endregion
    }

    #region Converter

    /// <summary>
    /// The same array-to-dictionary conversion as for questions, keyed by AnswerID: empty and
    /// repeated keys are dropped, and the first one wins.
    /// </summary>
    public class CustomAnswerListToDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Dictionary<string, CustomAnswer> dict = new Dictionary<string, CustomAnswer>();
            List<CustomAnswer> list = serializer.Deserialize<List<CustomAnswer>>(reader);
            if (list == null || list.Count == 0)
                return dict;

            foreach (var cell in list)
            {
                // Make sure id not empty or already in dictionary, add to dictionary
                if (!string.IsNullOrEmpty(cell.AnswerID) && !dict.ContainsKey(cell.AnswerID))
                {
                    dict.Add(cell.AnswerID, cell);
                }
            }

            return dict;
        }

        /// <summary>
        /// A null dictionary is written as an empty array.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Dictionary<string, CustomAnswer> dict = (Dictionary<string, CustomAnswer>)value;
            List<CustomAnswer> list = new List<CustomAnswer>();
            if (value == null)
            {
                serializer.Serialize(writer, list);
                return;
            }

            foreach (var item in dict.Values)
            {
                list.Add(item);
            }

            serializer.Serialize(writer, list);
        }
    }

    /// <summary>
    /// Keyed by LanguageStyleID, as in the XML reader, so GetQuestionValue sees the same keys from
    /// either source.
    /// </summary>
    public class QuestionValuesListToDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Dictionary<string, QuestionValue> dict = new Dictionary<string, QuestionValue>();
            List<QuestionValue> list = serializer.Deserialize<List<QuestionValue>>(reader);
            if (list == null || list.Count == 0)
                return dict;

            foreach (var cell in list)
            {
                // Make sure id not empty or already in dictionary, add to dictionary
                if (!string.IsNullOrEmpty(cell.LanguageStyleID) && !dict.ContainsKey(cell.LanguageStyleID))
                {
                    dict.Add(cell.LanguageStyleID, cell);
                }
            }

            return dict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Dictionary<string, QuestionValue> dict = (Dictionary<string, QuestionValue>)value;
            List<QuestionValue> list = new List<QuestionValue>();
            if (value == null)
            {
                serializer.Serialize(writer, list);
                return;
            }

            foreach (var item in dict.Values)
            {
                list.Add(item);
            }

            serializer.Serialize(writer, list);
        }
    }

    /// <summary>
    /// Fills an IndexedAnswerDictionary in array order with no filtering. A repeated answer ID
    /// throws from Add and ends the deserialization.
    /// </summary>
    public class AnswersListToIndexedAnswerDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IndexedAnswerDictionary idict = new IndexedAnswerDictionary();
            List<Answer> list = serializer.Deserialize<List<Answer>>(reader);
            if (list == null || list.Count == 0)
                return idict;

            foreach (var cell in list)
            {
                idict.Add(cell);
            }

            return idict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IndexedAnswerDictionary idict = (IndexedAnswerDictionary)value;
            List<Answer> list = new List<Answer>();
            if (value == null)
            {
                serializer.Serialize(writer, list);
                return;
            }

            // Enumerates in insertion order, so answers keep the order they were read in when
            // written out.
            foreach (var item in idict)
            {
                list.Add(item);
            }

            serializer.Serialize(writer, list);
        }
    }

    #endregion

    #endregion

    #region QuestionnaireLayout

    /// <summary>
    /// A layout record holding an ID, a name and a description. ReadXml reads only the attributes
    /// and ignores any child content.
    /// </summary>
    public class QuestionnaireLayout : IXmlSerializable
    {
        #region Attributes

        [XmlAttribute]
        [JsonProperty("ID")]
        public string ID { get; set; }

        [XmlAttribute]
        [JsonProperty("Name")]
        public string Name { get; set; }

        [XmlAttribute]
        [JsonProperty("Description")]
        public string Description { get; set; }

        #endregion

        #region Must Implements

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                ID = SerializationHelpers.GetAttributeStr("ID", reader);
                Name = SerializationHelpers.GetAttributeStr("Name", reader);
                Description = SerializationHelpers.GetAttributeStr("Description", reader);
                // Skip moves past the element and any children, so the caller goes on at the next
                // sibling. Because it sits inside the try, it runs only when all three attribute
                // reads succeed.
                reader.Skip();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        #endregion
    }

    #endregion
}
