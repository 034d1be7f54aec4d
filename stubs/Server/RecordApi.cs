// Stands in for the app's backend: the health records area and the partner (PDC) imaging portal.
// A visit (medical history) belongs to a patient or to a family member; its vital signs, assessments,
// plans, summaries, lab and imaging orders, prescriptions and appointments hang on its
// MedicalHistoryId. Records are given only to the user they belong to: the patient's own user, or the
// user who registered the family member. The prescription PDF is made with PDFsharp and the Segoe WP
// faces that PDFsharp ships, so it needs no fonts installed on the machine.
using System.Globalization;
using Microsoft.AspNetCore.StaticFiles;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.WPFonts;
using ZenteTo.Models;

namespace Server
{
    public partial class State
    {
        public List<Visit> Visits { get; set; } = new List<Visit>();
        public List<VitalSign> VitalSigns { get; set; } = new List<VitalSign>();
        public List<VisitRecord<Assessment>> Assessments { get; set; } = new List<VisitRecord<Assessment>>();
        public List<Plan> Plans { get; set; } = new List<Plan>();
        public List<VisitRecord<MedicalSummary>> MedicalSummaries { get; set; } = new List<VisitRecord<MedicalSummary>>();
        public List<VisitRecord<LabOrderInformation>> LabOrders { get; set; } = new List<VisitRecord<LabOrderInformation>>();
        public List<ImagingRecord> ImagingOrders { get; set; } = new List<ImagingRecord>();
        public List<Prescription> Prescriptions { get; set; } = new List<Prescription>();
        public List<Appointment> Appointments { get; set; } = new List<Appointment>();
        // The partner portal's own results, found by the patient's phone number.
        public List<PdcResult> PdcResults { get; set; } = new List<PdcResult>();

        public Visit VisitById(int medicalHistoryId) =>
            Visits.FirstOrDefault(v => v.MedicalHistory.MedicalHistoryId == medicalHistoryId);

        // The user a visit belongs to.
        public string OwnerOf(Visit visit) => visit.FamilyMemberId != null
            ? FamilyMembers.FirstOrDefault(m => m.FamilyMemberId == visit.FamilyMemberId)?.PatientUserId
            : Users.FirstOrDefault(u => u.PatientId == visit.PatientId)?.User.Id;

        public string PersonOf(Visit visit)
        {
            if (visit.FamilyMemberId != null)
            {
                var member = FamilyMembers.FirstOrDefault(m => m.FamilyMemberId == visit.FamilyMemberId);
                return member == null ? null : member.FirstName + " " + member.LastName;
            }
            var patient = Patients.FirstOrDefault(p => p.PatientId == visit.PatientId);
            return patient == null ? null : patient.FirstName + " " + patient.LastName;
        }

        // Every visit of the user and of the user's family members.
        public List<Visit> VisitsOfUser(string userId) => Visits.Where(v => OwnerOf(v) == userId).ToList();
    }

    public class Visit
    {
        public MedicalHistory MedicalHistory { get; set; }
        // Set for a patient's own visit; FamilyMemberId for a family member's.
        public int? PatientId { get; set; }
        public int? FamilyMemberId { get; set; }
        public string HCPName { get; set; }
    }

    // A record whose model does not carry its visit.
    public class VisitRecord<T>
    {
        public int MedicalHistoryId { get; set; }
        public T Record { get; set; }
    }

    // An imaging order; Record.AttachmentLink and Logo are server paths like "~\Images\...".
    public class ImagingRecord : VisitRecord<ImagingOrderInfomation>
    {
        public string Logo { get; set; }
    }

    public class Appointment
    {
        public int AppointmentId { get; set; }
        public int MedicalHistoryId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Reason { get; set; }
        public string AdditionalInformation { get; set; }
    }

    public class PdcResult
    {
        public string PhoneNumber { get; set; }
        public ImagingResultInfo Result { get; set; }
    }

    public static class RecordApi
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapGet("RetriveUserMedicalHistories", (HttpContext ctx) =>
            {
                var userId = Http.Query(ctx, "patientId");
                var refused = Auth.Refuse(ctx, userId);
                if (refused != null)
                    return refused;
                return Http.Json(state.Read(() =>
                {
                    var patientId = state.UserById(userId).PatientId;
                    return Newest(state.Visits.Where(v => v.FamilyMemberId == null && v.PatientId == patientId)
                        .Select(v => v.MedicalHistory));
                }));
            });

            api.MapGet("RetriveFMMedicalHistories", (HttpContext ctx) =>
            {
                var caller = Auth.UserId(ctx);
                if (caller == null)
                    return Results.StatusCode(401);
                int.TryParse(Http.Query(ctx, "familyMemberId"), out var memberId);
                return state.Read(() =>
                {
                    var member = state.FamilyMembers.FirstOrDefault(m => m.FamilyMemberId == memberId);
                    if (member == null)
                        return Results.NotFound();
                    if (member.PatientUserId != caller)
                        return Results.StatusCode(403);
                    return Http.Json(Newest(state.Visits.Where(v => v.FamilyMemberId == memberId).Select(v => v.MedicalHistory)));
                });
            });

            MapVisit(api, state, "GetMedicalHistoryHCPName", (ctx, visit) => visit.HCPName);
            MapVisit(api, state, "RetrieveVitalSign", (ctx, visit) =>
                Newest(state.VitalSigns.Where(r => r.MedicalHistoryId == Id(visit))));
            MapVisit(api, state, "RetrieveAssessments", (ctx, visit) =>
                Newest(Of(state.Assessments, visit)));
            MapVisit(api, state, "RetrievePlans", (ctx, visit) =>
                Newest(state.Plans.Where(r => r.MedicalHistoryId == Id(visit))));
            MapVisit(api, state, "RetrieveMedicalSummaries", (ctx, visit) =>
                Newest(Of(state.MedicalSummaries, visit)));
            MapVisit(api, state, "RetrieveLaboratoryOrderRequests", (ctx, visit) =>
                Of(state.LabOrders, visit).Select((r, i) =>
                {
                    r.Count = i + 1;
                    r.ResultFlag = !string.IsNullOrEmpty(r.Result);
                    return r;
                }).ToList());
            // The detail page opens the attachment as it is, so it gets a full address.
            MapVisit(api, state, "RetrieveImagingOrderRequests", (ctx, visit) =>
                state.ImagingOrders.Where(r => r.MedicalHistoryId == Id(visit)).Select((r, i) => new ImagingOrderInfomation
                {
                    ImagingRequestId = r.Record.ImagingRequestId,
                    Count = i + 1,
                    ImagingName = r.Record.ImagingName,
                    Remark = r.Record.Remark,
                    Result = r.Record.Result,
                    ResultFlag = !string.IsNullOrEmpty(r.Record.Result),
                    ModifiedBy = r.Record.ModifiedBy,
                    SubmittedDate = r.Record.SubmittedDate,
                    AttachmentLink = FullLink(ctx, r.Record.AttachmentLink),
                    AttachmentFlag = !string.IsNullOrEmpty(r.Record.AttachmentLink),
                }).ToList());
            MapVisit(api, state, "RetrievePrescriptions", (ctx, visit) =>
                state.Prescriptions.Where(r => r.MedicalHistoryId == Id(visit)).ToList());
            MapVisit(api, state, "GetAppointmentInfos", (ctx, visit) =>
                state.Appointments.Where(a => a.MedicalHistoryId == Id(visit)).OrderByDescending(a => a.Start)
                    .Select(a => new AppointmentInfo
                    {
                        AppointmentId = a.AppointmentId,
                        HCPName = visit.HCPName,
                        Reason = a.Reason,
                        Date = a.Start.ToString("dd", CultureInfo.InvariantCulture),
                        MonthName = a.Start.ToString("MMM", CultureInfo.InvariantCulture),
                        Time = Time(a.Start) + " - " + Time(a.End),
                        StatusColor = StatusColor(a),
                    }).ToList());

            api.MapGet("GetUserAppointments", (HttpContext ctx) => ForUser(ctx, state, visits =>
                state.Appointments.Select(a => new { a, visit = visits.FirstOrDefault(v => Id(v) == a.MedicalHistoryId) })
                    .Where(x => x.visit != null).OrderByDescending(x => x.a.Start)
                    .Select(x => new AppointmentModel
                    {
                        AppointmentDate = x.a.Start,
                        Name = state.PersonOf(x.visit),
                        MedicalServiceTitle = x.a.Reason,
                        AdditionalInformation = x.a.AdditionalInformation,
                        FamilyMemberName = x.visit.FamilyMemberId != null ? state.PersonOf(x.visit) : null,
                        HCPName = x.visit.HCPName,
                        Reason = x.a.Reason,
                        Date = x.a.Start.ToString("dd", CultureInfo.InvariantCulture),
                        MonthName = x.a.Start.ToString("MMM", CultureInfo.InvariantCulture),
                        Time = Time(x.a.Start),
                        StartTimeString = Time(x.a.Start),
                        EndTimeString = Time(x.a.End),
                        StatusColor = StatusColor(x.a),
                    }).ToList()));

            // Newest visit first, each drug with the name of the person it was prescribed for.
            api.MapGet("GetLatestPrescription", (HttpContext ctx) => ForUser(ctx, state, visits =>
                visits.OrderByDescending(v => v.MedicalHistory.DateCreated)
                    .SelectMany(v => state.Prescriptions.Where(p => p.MedicalHistoryId == Id(v))
                        .Select(p => new PrescriptionInfo { Prescription = p, Prescribedfor = state.PersonOf(v) }))
                    .ToList()));

            // The clinic's imaging orders of the user's visits, with their server paths.
            api.MapGet("GetImagingResults", (HttpContext ctx) => ForUser(ctx, state, visits =>
                state.ImagingOrders.Select(r => new { r, visit = visits.FirstOrDefault(v => Id(v) == r.MedicalHistoryId) })
                    .Where(x => x.visit != null)
                    .Select(x => new ImagingResultInfo
                    {
                        ImagingOrder = new ImagingOrder { Name = x.r.Record.ImagingName, Logo = x.r.Logo },
                        ImageOrderRequest = new ImageOrderRequest { Result = x.r.Record.Result, Date = x.r.Record.SubmittedDate ?? x.visit.MedicalHistory.DateCreated },
                        PatientFullName = state.PersonOf(x.visit),
                        AttachmentLink = x.r.Record.AttachmentLink,
                    })
                    .OrderByDescending(i => i.ImageOrderRequest.Date).ToList()));

            // The partner portal knows the patient by phone number.
            api.MapGet("GetPDCImagingResults", (HttpContext ctx) =>
            {
                var caller = Auth.UserId(ctx);
                if (caller == null)
                    return Results.StatusCode(401);
                return Http.Json(state.Read(() =>
                {
                    var phone = state.UserById(caller).User.PhoneNumber;
                    return state.PdcResults.Where(r => phone != null && r.PhoneNumber == phone).Select(r => r.Result).ToList();
                }));
            });

            api.MapGet("Pdc/{name}", (string name) => PdcFile(name));

            // Opened in the phone's browser, which sends no token.
            api.MapGet("PrescriptionGeneratePdf/Print", (HttpContext ctx) =>
            {
                int.TryParse(Http.Query(ctx, "medicalHistoryId"), out var id);
                var pdf = state.Read(() =>
                {
                    var visit = state.VisitById(id);
                    var drugs = state.Prescriptions.Where(p => p.MedicalHistoryId == id).ToList();
                    return visit == null || drugs.Count == 0 ? null : PrescriptionPdf(state, visit, drugs);
                });
                return pdf == null ? Results.NotFound() : Results.File(pdf, "application/pdf");
            });
        }

        // The partner portal's files, at its own address (App.pdcUrl, the server's root) and under
        // the API too.
        public static void MapPartnerPortal(IEndpointRouteBuilder app)
        {
            app.MapGet("/Pdc/{name}", (string name) => PdcFile(name));
        }

        static IResult PdcFile(string name)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Images", "Pdc", Path.GetFileName(name));
            if (!File.Exists(file))
                return Results.NotFound();
            if (!new FileExtensionContentTypeProvider().TryGetContentType(file, out var type))
                type = "application/octet-stream";
            return Results.File(file, type);
        }

        // A per-visit list, for the visit's owner only.
        static void MapVisit(RouteGroupBuilder api, State state, string name, Func<HttpContext, Visit, object> read)
        {
            api.MapGet(name, (HttpContext ctx) =>
            {
                var caller = Auth.UserId(ctx);
                if (caller == null)
                    return Results.StatusCode(401);
                int.TryParse(Http.Query(ctx, "medicalHistoryId"), out var id);
                return state.Read(() =>
                {
                    var visit = state.VisitById(id);
                    if (visit == null)
                        return Results.NotFound();
                    if (state.OwnerOf(visit) != caller)
                        return Results.StatusCode(403);
                    return Http.Json(read(ctx, visit));
                });
            });
        }

        static IResult ForUser(HttpContext ctx, State state, Func<List<Visit>, object> read)
        {
            var caller = Auth.UserId(ctx);
            if (caller == null)
                return Results.StatusCode(401);
            return Http.Json(state.Read(() => read(state.VisitsOfUser(caller))));
        }

        static int Id(Visit visit) => visit.MedicalHistory.MedicalHistoryId;

        static List<T> Of<T>(List<VisitRecord<T>> records, Visit visit) =>
            records.Where(r => r.MedicalHistoryId == Id(visit)).Select(r => r.Record).ToList();

        static List<T> Newest<T>(IEnumerable<T> records) where T : TrackUserSettingOperation =>
            records.OrderByDescending(r => r.DateCreated).ToList();

        static string Time(DateTime time) => time.ToString("hh:mm tt", CultureInfo.InvariantCulture);

        // Green while the appointment is ahead, grey once it has passed.
        static string StatusColor(Appointment a) => a.End >= DateTime.Now ? "#4CAF50" : "#9E9E9E";

        static string FullLink(HttpContext ctx, string path) => string.IsNullOrEmpty(path) ? null
            : $"{ctx.Request.Scheme}://{ctx.Request.Host}{ServerHost.ApiPath}{path.Replace('\\', '/').Substring(1)}";

        static byte[] PrescriptionPdf(State state, Visit visit, List<Prescription> drugs)
        {
            Fonts.Install();
            var document = new PdfDocument();
            document.Info.Title = "Prescription " + Id(visit);
            var page = document.AddPage();
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                var title = new XFont("Segoe WP", 18, XFontStyleEx.Bold);
                var bold = new XFont("Segoe WP", 11, XFontStyleEx.Bold);
                var text = new XFont("Segoe WP", 10);
                double y = 50;
                void Line(string s, XFont font, double x = 50, double step = 16)
                {
                    gfx.DrawString(s, font, XBrushes.Black, x, y);
                    y += step;
                }
                Line("Prescription", title, step: 28);
                Line("Patient: " + state.PersonOf(visit), text);
                Line("Visit date: " + visit.MedicalHistory.DateCreated?.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture), text);
                Line("Prescribed by: " + visit.HCPName, text, step: 26);
                var n = 1;
                foreach (var p in drugs)
                {
                    Line($"{n++}. {p.DrugName} {p.Strength} {p.DosageForm}", bold);
                    Line($"Dose: {p.Dose}   Frequency: {p.Frequency}   For {p.Duration} {p.DurationUnit}", text, 65);
                    Line($"Quantity: {p.Quantity}   Volume: {p.Volume}", text, 65);
                    if (!string.IsNullOrEmpty(p.UsageInstruction))
                        Line("Instruction: " + p.UsageInstruction, text, 65);
                    y += 8;
                }
            }
            using var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        // Every face asked for is one of the Segoe WP faces shipped inside PDFsharp.
        class Fonts : IFontResolver
        {
            static readonly object Gate = new object();

            public static void Install()
            {
                lock (Gate)
                    if (GlobalFontSettings.FontResolver == null)
                        GlobalFontSettings.FontResolver = new Fonts();
            }

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
                new FontResolverInfo(isBold ? "SegoeWP-Bold" : "SegoeWP", false, isItalic);

            public byte[] GetFont(string faceName) =>
                faceName == "SegoeWP-Bold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
        }
    }
}
