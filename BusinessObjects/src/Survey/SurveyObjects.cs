/*
 * Survey data exchanged by data contract: a question with its answer options, answers that can
 * point to a next question and carry normal and pressed images, and profiles that bind surveys to
 * kiosk lists or to user groups. SurveyInfo pairs one question with its answer list. Each
 * SurveyAnswer repeats its QuestionID, and NextQuestionId lets answers chain questions into a
 * branching flow. No member here checks ids or links.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.Survey
{
    /// <summary>
    /// Both the private fields and the public properties are data members, under names that differ
    /// only in case, so the contract holds a separate element for each.
    /// </summary>
    [DataContract(Name="SurveyInfo", Namespace="")]
    public class SurveyInfo
    {
        /// <summary>
        /// Вопрос опроса.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        private SurveyQuestion surveyQuestion;

        /// <summary>
        /// Варианты ответа.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        private List<SurveyAnswer> surveyAnswers;

        /// <summary>
        /// Вопрос опроса.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public SurveyQuestion SurveyQuestion { get; set; }

        /// <summary>
        /// Варианты ответа.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<SurveyAnswer> SurveyAnswers
        {
            // Backed by the surveyAnswers field, so the same list is written under both names.
            get { return surveyAnswers; }
            set { surveyAnswers = value; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public SurveyInfo()
        {
            // DataContractSerializer skips constructors, so this empty list exists only for
            // objects created in code; after XML reading the list comes from the data and is null
            // when its element is absent.
            SurveyAnswers= new List<SurveyAnswer>();
        }
    }

    /// <summary>
    /// Параметры запроса на сохранение связки опрос и критерий киосков.
    /// </summary>
    [DataContract(Name = "SurveyKioskProfile", Namespace = "")]
    public class SurveyKioskProfile
    {
        /// <summary>
        /// Without EmitDefaultValue=false every member is written, and a null id is written as a
        /// nil element.
        /// </summary>
        [DataMember]
        public int? SurveyKioskProfileId { get; set; }

        [DataMember]
        public string ProfileName { get; set; }

        /// <summary>
        /// Left null by both constructors and set only through the property.
        /// </summary>
        [DataMember]
        public string[] Kiosks { get; set; }

        [DataMember]
        public string KioskTmp { get; set; }

        /// <summary>
        /// Declared explicitly because adding the three-argument constructor removes the implicit
        /// parameterless one.
        /// </summary>
        public SurveyKioskProfile()
        {

        }

        /// <summary>
        /// Chains to the empty constructor, then sets the id, the name and KioskTmp; Kiosks stays
        /// null.
        /// </summary>
        public SurveyKioskProfile(int surveyKioskProfileId, string profileName, string kioskTmp) : this()
        {
            this.SurveyKioskProfileId = surveyKioskProfileId;
            this.ProfileName = profileName;
            KioskTmp = kioskTmp;
        }
    }

    /// <summary>
    /// Параметры запроса на сохранение пользовательского критерия опроса.
    /// </summary>
    [DataContract(Name = "SurveyProfiles", Namespace = "")]
    public class SurveyProfiles
    {
        [DataMember]
        public int SurveyProfileId { get; set; }

        [DataMember]
        public int UserGroupProfileId { get; set; }

        /// <summary>
        /// Nullable here, while SurveyUserProfile.IsOnlySurvey is a plain bool.
        /// </summary>
        [DataMember]
        public bool? IsOnlySurvey { get; set; }
    }

    [DataContract(Name = "SurveyUserProfile", Namespace = "")]
    public class SurveyUserProfile
    {
        [DataMember]
        public int? UserGroupProfileId { get; set; }

        [DataMember]
        public string UserGroupProfileName { get; set; }

        [DataMember]
        public bool IsOnlySurvey { get; set; }

        public SurveyUserProfile()
        {

        }

        /// <summary>
        /// The int id is widened into the nullable property, so objects built through this
        /// constructor always have an id.
        /// </summary>
        public SurveyUserProfile(int userGroupProfileId, string userGroupProfileName, bool isOnlySurvey) : this()
        {
            this.UserGroupProfileId = userGroupProfileId;
            this.UserGroupProfileName = userGroupProfileName;
            this.IsOnlySurvey = isOnlySurvey;
        }
    }

    /// <summary>
    /// Объект варианта ответа.
    /// </summary>
    [DataContract(Name = "SurveyAnswer", Namespace = "")]
    public class SurveyAnswer
    {
        /// <summary>
        /// Id варианта ответа.
        /// </summary>
        [DataMember]
        public int AnswerID { get; set; }

        /// <summary>
        /// Id вопроса.
        /// </summary>
        [DataMember]
        public int QuestionID { get; set; }

        /// <summary>
        /// Текст варианта ответа.
        /// </summary>
        [DataMember]
        public string AnswerText { get; set; }

        /// <summary>
        /// Объект картинки.
        /// </summary>
        [DataMember]
        public Multimedia NormalImage { get; set; }

        /// <summary>
        /// Объект картинки.
        /// </summary>
        [DataMember]
        public Multimedia PressedImage { get; set; }

        /// <summary>
        /// Порядковый номер вопроса.
        /// </summary>
        [DataMember]
        public int? SortOrder { get; set; }

        /// <summary>
        /// Id следующего вопроса.
        /// </summary>
        [DataMember]
        public int? NextQuestionId { get; set; }
    }

    /// <summary>
    /// Класс вопроса опроса
    /// </summary>
    [DataContract(Name="SurveyQuestion", Namespace="")]
    public class SurveyQuestion
    {
        /// <summary>
        /// Id вопроса.
        /// </summary>
        [DataMember]
        public int QuestionId { get; set; }

        /// <summary>
        /// Текст вопроса.
        /// </summary>
        [DataMember]
        public string QuestionText { get; set; }

        /// <summary>
        /// Тип расположения ответов.
        /// </summary>
        [DataMember]
        public AnswerTypeEnum LayoutType { get; set; }

        /// <summary>
        /// Метод отображения варианта ответа.
        /// </summary>
        [DataMember]
        public AnswerMethodEnum LayoutMethod { get; set; }

        /// <summary>
        /// Ответы на вопрос.
        /// </summary>
        [DataMember]
        public List<SurveyAnswer> Answers { get; set; }

        /// <summary>
        /// Переопределенный тустринг.
        /// Для отладки.
        /// </summary>
        public override string ToString()
        {
            // Question 5 with text Да gives "Вопрос № 5, Текст:Да"; a null text leaves the part
            // after the colon empty.
            return string.Format("Вопрос № {0}, Текст:{1}", this.QuestionId, this.QuestionText);
        }
    }
}
