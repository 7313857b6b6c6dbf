// Stands in for the server's Questionnaire area (notes/server.md §2.11): the questionnaire layouts
// with their questions and answer choices per language style, the questionnaires a patient has
// started or submitted with their saved answers, and the signatures given on them. Answers and
// signatures arrive encrypted (§1.7) and are kept in plain text, so each client reads them back
// under its own key. The XML takes the shapes the client's model readers expect: documents in
// http://schemas.example, saved answers in http://www.vendor.example, questions, answer choices
// and custom answers in the model's own namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel.AppRights;
using MineVik.DataModel.Questionnaire;
using MineVik.DataModel.TreatmentCard;

namespace OceanServer
{
    public static class Questionnaires
    {
        static readonly XNamespace Doc = "http://schemas.example";
        static readonly XNamespace Saved = "http://www.vendor.example";
        static readonly XNamespace Model = typeof(TxCardEntry).GetCustomAttribute<XmlRootAttribute>().Namespace;
        /// <summary>State of the client's copy, not of the record: never stored.</summary>
        static readonly string[] CopyFlags = { "ExistsInDatabase", "Dirty", "WriteLockRecord" };

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/Questionnaire/GetEmployeesWithQuestionnaireSignatureRight", (Store store) =>
            {
                lock (store.Sync)
                    return Wire.Xml(store.Rows("Employees")
                        .Where(e => e["Rights"].AsArray().Any(r => (string)r == nameof(AvailableRightsEnumerations.AvailableRights.arSignQuestionnaire)))
                        .Select(e =>
                        {
                            string[] name = ((string)e["IndexName"]).Split(", ");
                            return new Employee { ID = (string)e["PersonID"], LastName = name[0], FirstName = name.Length > 1 ? name[1] : string.Empty };
                        }).ToArray());
            });

            // The patient's questionnaires, named after their layouts; deleted ones are left out.
            app.MapGet("/Questionnaire/GetQuestionnairesForPatient", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                    return Images.Xml(new XElement("ArrayOfPatientQuestionnaireInfo", store.Rows("PatientQuestionnaires")
                        .Where(pq => Rows.Same(pq["PatientID"], Wire.Query(c, "PatientID")) && !IsTrue(pq["Deleted"]))
                        .Select(pq =>
                        {
                            XElement info = Rows.Element("PatientQuestionnaireInfo", pq);
                            JsonObject layout = Layout(store, (string)pq["QuestionnaireID"]);
                            info.SetAttributeValue("Name", layout?["Name"]);
                            info.SetAttributeValue("Description", layout?["Description"]);
                            return info;
                        })));
            });

            app.MapGet("/Questionnaire/GetLanguageStyles", (Store store) =>
            {
                lock (store.Sync)
                    return Images.Xml(new XElement("ArrayOfLanguageStyle", store.Rows("LanguageStyles").Select(s => Rows.Element("LanguageStyle", s))));
            });

            app.MapGet("/Questionnaire/GetQuestionnaireLayouts", (Store store) =>
            {
                lock (store.Sync)
                    return Images.Xml(new XElement("ArrayOfQuestionnaireLayout", store.Rows("Questionnaires").Select(q => Rows.Element("QuestionnaireLayout", q))));
            });

            // Each layout has one version, so it is the one in force at any date.
            app.MapGet("/Questionnaire/GetQuestionnaireLayout", (HttpContext c, Store store) => LayoutXml(store, Wire.Query(c, "QuestionnaireID")));
            app.MapGet("/Questionnaire/GetQuestionnaireLayoutAsOfDate", (HttpContext c, Store store) => LayoutXml(store, Wire.Query(c, "QuestionnaireID")));

            app.MapGet("/Questionnaire/GetQuestionnaireData", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                {
                    JsonObject pq = store.Rows("PatientQuestionnaires").FirstOrDefault(r => Rows.Same(r["ID"], Wire.Query(c, "PatientQuestionnaireID")));
                    return pq == null ? Wire.Text(string.Empty) : Images.Xml(PatientQuestionnaireXml(store.Client(c), pq));
                }
            });

            // Stores the questionnaire's values and its answers: an answer sent as deleted is
            // removed, any other replaces the stored one with its ID. Answers sent no more stay.
            app.MapPost("/Questionnaire/SetQuestionnaireData", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                XElement sent = XElement.Parse(await Rows.Body(c));
                lock (store.Sync)
                {
                    List<JsonObject> all = store.Rows("PatientQuestionnaires");
                    JsonObject pq = all.FirstOrDefault(r => Rows.Same(r["ID"], (string)sent.Attribute("ID")));
                    if (pq == null)
                        all.Add(pq = new JsonObject { ["Answers"] = new JsonArray() });
                    foreach (XAttribute a in sent.Attributes().Where(a => !a.IsNamespaceDeclaration && !CopyFlags.Contains(a.Name.LocalName)))
                        pq[a.Name.LocalName] = a.Value;
                    JsonArray answers = pq["Answers"].AsArray();
                    foreach (XElement x in sent.Descendants().Where(d => d.Name.LocalName == "PatientAnswer"))
                    {
                        answers.Remove(answers.FirstOrDefault(a => Rows.Same(a["ID"], (string)x.Attribute("ID"))));
                        if (!IsTrue((string)x.Attribute("Deleted")))
                            answers.Add(Answer(client, x));
                    }
                    return Images.Xml(PatientQuestionnaireXml(client, pq));
                }
            });

            // Keeps a signature on a stored questionnaire (the image as the client's Base64 text);
            // one sent as deleted is removed.
            app.MapPost("/Questionnaire/SetQuestionnaireSignatureData", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                XElement sent = XElement.Parse(await Rows.Body(c));
                Func<string, string> value = name => (string)sent.Attribute(name) ?? string.Empty;
                JsonObject signature = new JsonObject
                {
                    ["ID"] = value("ID"),
                    ["PatientQuestionnaireID"] = value("PatientQuestionnaireID"),
                    ["SignerType"] = value("SignerType"),
                    ["SignatureDate"] = value("SignatureDate"),
                    ["RecordID"] = SessionCrypto.Decrypt(client, value("RecordID")),
                    ["Note"] = value("Note").Length == 0 ? string.Empty : SessionCrypto.Decrypt(client, value("Note")),
                    ["Signature"] = SessionCrypto.Decrypt(client, sent.Elements().Single(e => e.Name.LocalName == "SignatureBytes").Value)
                };
                lock (store.Sync)
                {
                    if (signature["Signature"] == null || !store.Rows("PatientQuestionnaires").Any(pq => Rows.Same(pq["ID"], value("PatientQuestionnaireID"))))
                        return Wire.Xml(false);
                    List<JsonObject> signatures = store.Rows("QuestionnaireSignatures");
                    signatures.RemoveAll(s => Rows.Same(s["ID"], value("ID")));
                    if (!IsTrue(value("Deleted")))
                        signatures.Add(signature);
                }
                return Wire.Xml(true);
            });
        }

        static bool IsTrue(JsonNode value)
        {
            return bool.TryParse((string)value, out bool flag) && flag;
        }

        static JsonObject Layout(Store store, string questionnaireId)
        {
            return store.Rows("Questionnaires").FirstOrDefault(q => Rows.Same(q["ID"], questionnaireId));
        }

        /// <summary>
        /// A layout: its questions in order, each question's and answer choice's text in every
        /// language style (seed "Text" lists follow the order of "LanguageStyles").
        /// </summary>
        static IResult LayoutXml(Store store, string questionnaireId)
        {
            lock (store.Sync)
            {
                JsonObject layout = Layout(store, questionnaireId);
                if (layout == null)
                    return Wire.Text(string.Empty);
                List<string> styles = store.Rows("LanguageStyles").Select(s => (string)s["ID"]).ToList();
                Func<XName, JsonNode, IEnumerable<XElement>> texts = (name, text) =>
                    text.AsArray().Select((t, i) => new XElement(name, new XAttribute("LanguageStyleID", styles[i]), new XAttribute("ValueStr", (string)t), new XAttribute("DisplayStr", (string)t)));
                XElement root = Rows.Element(Doc + "Questionnaire", layout);
                root.Add(new XElement(Doc + "Questions", layout["Questions"].AsArray().Select((q, i) =>
                {
                    XElement question = Rows.Element(Model + "Question", q.AsObject());
                    question.Add(new XAttribute("QuestionnaireID", layout["ID"]), new XAttribute("Index", i), new XAttribute("TabOrder", i + 1),
                        new XElement(Model + "QuestionValues", texts(Model + "QuestionValue", q["Text"])),
                        new XElement(Model + "Answers", (q["Answers"]?.AsArray() ?? new JsonArray()).Select((a, j) =>
                        {
                            XElement answer = Rows.Element(Model + "Answer", a.AsObject());
                            answer.Add(new XAttribute("QuestionID", q["ID"]), new XAttribute("Index", j),
                                new XElement(Model + "AnswerValues", texts(Model + "AnswerValue", a["Text"]).Select(v => { v.Add(new XAttribute("AnswerID", a["ID"])); return v; })));
                            return answer;
                        })));
                    return question;
                })));
                return Images.Xml(root);
            }
        }

        /// <summary>
        /// A stored questionnaire with its answers, the answers' question and choice IDs, values
        /// and custom answers encrypted for the client.
        /// </summary>
        static XElement PatientQuestionnaireXml(Client client, JsonObject pq)
        {
            Func<JsonNode, string> encrypt = value => SessionCrypto.Encrypt(client, (string)value ?? string.Empty);
            XElement root = Rows.Element(Doc + "PatientQuestionnaire", pq);
            root.SetAttributeValue("ExistsInDatabase", true);
            root.Add(new XElement(Doc + "PatientAnswers", pq["Answers"].AsArray().Select(a => new XElement(Saved + "PatientAnswer",
                new XAttribute("ID", a["ID"]), new XAttribute("PatientQuestionnaireID", pq["ID"]),
                new XAttribute("QuestionID", encrypt(a["QuestionID"])), new XAttribute("AnswerID", encrypt(a["AnswerID"])),
                new XAttribute("ValueStr", encrypt(a["ValueStr"])), new XAttribute("ValueDecEnc", encrypt(a["ValueDec"])), new XAttribute("ValueDateEnc", encrypt(a["ValueDate"])),
                new XAttribute("Index", (string)a["Index"] ?? "0"), new XAttribute("PatientAnswerDateTime", (string)a["PatientAnswerDateTime"] ?? "0"), new XAttribute("ExistsInDatabase", true),
                new XElement(Saved + "PatientCustomAnswers", (a["CustomAnswers"]?.AsArray() ?? new JsonArray()).Select(ca => new XElement(Model + "CustomAnswer",
                    new XAttribute("ID", ca["ID"]), new XAttribute("PatientAnswerID", a["ID"]), new XAttribute("Index", (string)ca["Index"] ?? "0"),
                    new XAttribute("AnswerID", encrypt(ca["AnswerID"])), new XAttribute("ValueStr", encrypt(ca["ValueStr"])), new XAttribute("ExistsInDatabase", true))))))));
            return root;
        }

        /// <summary>An answer as the client sent it, its encrypted values read back.</summary>
        static JsonObject Answer(Client client, XElement sent)
        {
            Func<XElement, string, string> plain = (x, name) => SessionCrypto.Decrypt(client, (string)x.Attribute(name) ?? string.Empty) ?? string.Empty;
            return new JsonObject
            {
                ["ID"] = (string)sent.Attribute("ID"),
                ["QuestionID"] = plain(sent, "QuestionID"),
                ["AnswerID"] = plain(sent, "AnswerID"),
                ["ValueStr"] = plain(sent, "ValueStr"),
                ["ValueDec"] = plain(sent, "ValueDecEnc"),
                ["ValueDate"] = plain(sent, "ValueDateEnc"),
                ["Index"] = (string)sent.Attribute("Index"),
                ["PatientAnswerDateTime"] = (string)sent.Attribute("PatientAnswerDateTime"),
                ["CustomAnswers"] = new JsonArray(sent.Descendants().Where(d => d.Name.LocalName == "CustomAnswer").Select(ca => (JsonNode)new JsonObject
                {
                    ["ID"] = (string)ca.Attribute("ID"),
                    ["AnswerID"] = plain(ca, "AnswerID"),
                    ["ValueStr"] = plain(ca, "ValueStr"),
                    ["Index"] = (string)ca.Attribute("Index")
                }).ToArray())
            };
        }
    }
}
