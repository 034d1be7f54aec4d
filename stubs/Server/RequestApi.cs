// Stands in for the app's backend: the service catalogue and the home-care requests. A request is
// assigned to the nearest active HCP within HcpRadiusKm of the patient's position, else it stays pending
// and the answer says no HCP was found; a refresh counts the HCP it was with as not answering and passes
// it on to the next nearest one not yet tried. A completed visit takes one feedback.
using ZenteTo.Models;
using Newtonsoft.Json;

namespace Server
{
    public partial class State
    {
        public List<MedicalService> MedicalServices { get; set; } = new List<MedicalService>();
        public List<ServiceCategory> ServiceCategories { get; set; } = new List<ServiceCategory>();
        public List<WelrenexPhoneNumber> WelrenexPhones { get; set; } = new List<WelrenexPhoneNumber>();
        public List<PromotionBanner> Promotions { get; set; } = new List<PromotionBanner>();
        public List<Hcp> Hcps { get; set; } = new List<Hcp>();
        public List<ServiceRequest> ServiceRequests { get; set; } = new List<ServiceRequest>();
        public List<HcpFeedback> Feedbacks { get; set; } = new List<HcpFeedback>();

        [JsonIgnore] public double HcpRadiusKm { get; set; } = 10;
    }

    // A category of the catalogue and the services it holds.
    public class ServiceCategory
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public List<int> ServiceIds { get; set; } = new List<int>();
    }

    // A health-care provider with the position last reported by the HCP's phone.
    public class Hcp
    {
        public string UserId { get; set; }
        public string FullName { get; set; }
        public string PhoneNumber { get; set; }
        public string Qualifications { get; set; }
        public string Photo { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool Active { get; set; }
    }

    // One request: for a user (the patient, or a dependant when RequesterUserId is the sponsor) or for
    // a family member (FamilyMemberId > 0) of PatientUserId.
    public class ServiceRequest
    {
        public int Id { get; set; }
        public int MedicalServiceId { get; set; }
        public string PatientUserId { get; set; }
        public string RequesterUserId { get; set; }
        public int FamilyMemberId { get; set; }
        public double PatientLatitude { get; set; }
        public double PatientLongitude { get; set; }
        public int NumberOfVisit { get; set; }
        public MedicalRequestStatus Status { get; set; }
        public DateTime DateCreated { get; set; }
        public string HcpUserId { get; set; }
        public List<string> RejectedHcps { get; set; } = new List<string>();
        public int MedicalHistoryId { get; set; }
        public int FeedbackId { get; set; }
    }

    public class HcpFeedback
    {
        public int FeedbackId { get; set; }
        public int MedicalHistoryId { get; set; }
        public string HcpUserId { get; set; }
        public string UserId { get; set; }
        public int Rating { get; set; }
        public string Feedback { get; set; }
        public DateTime DateCreated { get; set; }
    }

    public static class RequestApi
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapGet("GetServicesList", () => Http.Json(state.Read(() => state.MedicalServices.ToList())));

            api.MapGet("GetMedicalServiceCategories", () => Http.Json(state.Read(() => state.ServiceCategories
                .Select(c => new MedicalCategoriesWithServices
                {
                    Title = c.Title,
                    Description = c.Description,
                    Services = c.ServiceIds.Select(id => state.MedicalServices.FirstOrDefault(s => s.MedicalServiceId == id))
                        .Where(s => s != null).ToList(),
                }).ToList())));

            api.MapGet("GetWelrenexPhones", () => Http.Json(state.Read(() => state.WelrenexPhones.ToList())));

            api.MapGet("GetPromos", () => Http.Json(state.Read(() => state.Promotions.ToList())));

            api.MapGet("GetActiveHcps", () => Http.Json(state.Read(() => state.Hcps.Where(h => h.Active)
                .Select(h => new ActiveHcp { Latitude = h.Latitude, Longitude = h.Longitude }).ToList())));

            api.MapGet("GetActiveRequestCount", (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                return Http.Json(state.Read(() => Visible(state, userId)
                    .Count(r => r.Status != MedicalRequestStatus.Completed).ToString()));
            });

            api.MapPost("CreateServiceRequest", async (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                var info = await Http.Body<MedicalRequestInformation>(ctx);
                var msr = info?.medicalServiceRequest;
                if (msr == null || info.NumberOfVisit < 1)
                    return Results.BadRequest();
                return state.Change(() =>
                {
                    var allowed = msr.RequesterUserId == null
                        ? msr.PatientUserId == userId
                        : msr.RequesterUserId == userId && IsDependantOf(state, msr.PatientUserId, userId);
                    if (!allowed)
                        return Results.StatusCode(403);
                    if (!state.MedicalServices.Any(s => s.MedicalServiceId == msr.MedicalServiceId))
                        return Results.NotFound();
                    var request = Add(state, new ServiceRequest
                    {
                        MedicalServiceId = msr.MedicalServiceId,
                        PatientUserId = msr.PatientUserId,
                        RequesterUserId = msr.RequesterUserId,
                        PatientLatitude = msr.PatientLatitude,
                        PatientLongitude = msr.PatientLongitude,
                        NumberOfVisit = info.NumberOfVisit,
                    });
                    return Http.Json(Answer(request));
                });
            });

            api.MapPost("CreateFamilyMemberServiceRequest", async (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                var info = await Http.Body<FamilyMedicalRequestInformation>(ctx);
                var fmsr = info?.familyMedicalServiceRequest;
                if (fmsr == null || info.NumberOfVisit < 1)
                    return Results.BadRequest();
                return state.Change(() =>
                {
                    if (fmsr.PatientUserId != userId
                        || !state.FamilyMembers.Any(m => m.FamilyMemberId == fmsr.FamilyMemberId && m.PatientUserId == userId))
                        return Results.StatusCode(403);
                    if (!state.MedicalServices.Any(s => s.MedicalServiceId == fmsr.MedicalServiceId))
                        return Results.NotFound();
                    var request = Add(state, new ServiceRequest
                    {
                        MedicalServiceId = fmsr.MedicalServiceId,
                        PatientUserId = userId,
                        FamilyMemberId = fmsr.FamilyMemberId,
                        PatientLatitude = fmsr.PatientLatitude,
                        PatientLongitude = fmsr.PatientLongitude,
                        NumberOfVisit = info.NumberOfVisit,
                    });
                    return Http.Json(Answer(request));
                });
            });

            api.MapPost("RefreshRequest", Task<IResult> (HttpContext ctx) => Refresh(ctx, state, false));
            api.MapPost("RefreshFMRequest", Task<IResult> (HttpContext ctx) => Refresh(ctx, state, true));

            api.MapGet("GetListOfRequestHistory", (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                return Http.Json(state.Read(() => Visible(state, userId)
                    .OrderByDescending(r => r.DateCreated).ThenByDescending(r => r.Id)
                    .Select(r => History(state, r)).ToList()));
            });

            api.MapPost("CreateFeedbackAndRating", async (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                var info = await Http.Body<FeedbackInfo>(ctx);
                if (info == null || info.MedicalHistoryId <= 0 || info.Rating < 1 || info.Rating > 5)
                    return Http.Json(false);
                return Http.Json(state.Change(() =>
                {
                    var request = Visible(state, userId).FirstOrDefault(r =>
                        r.MedicalHistoryId == info.MedicalHistoryId && r.Status == MedicalRequestStatus.Completed);
                    if (request == null || state.Feedbacks.Any(f => f.MedicalHistoryId == info.MedicalHistoryId))
                        return false;
                    var feedback = new HcpFeedback
                    {
                        FeedbackId = state.Feedbacks.Select(f => f.FeedbackId).DefaultIfEmpty(0).Max() + 1,
                        MedicalHistoryId = info.MedicalHistoryId,
                        HcpUserId = request.HcpUserId,
                        UserId = userId,
                        Rating = info.Rating,
                        Feedback = info.Feedback,
                        DateCreated = DateTime.Now,
                    };
                    state.Feedbacks.Add(feedback);
                    request.FeedbackId = feedback.FeedbackId;
                    return true;
                }));
            });
        }

        static async Task<IResult> Refresh(HttpContext ctx, State state, bool family)
        {
            var userId = Auth.UserId(ctx);
            if (userId == null)
                return Results.StatusCode(401);
            var info = await Http.Body<RequestInfo>(ctx);
            if (info == null)
                return Results.BadRequest();
            return state.Change(() =>
            {
                var id = family ? info.FamilyMemberRequestId : info.MedicalRequestId;
                var request = state.ServiceRequests.FirstOrDefault(r => r.Id == id && (r.FamilyMemberId > 0) == family);
                if (request == null)
                    return Results.NotFound();
                if (request.PatientUserId != userId && request.RequesterUserId != userId)
                    return Results.StatusCode(403);
                if (request.Status == MedicalRequestStatus.Pending)
                {
                    // The HCP it was with has not accepted it in time: pass it on.
                    foreach (var tried in (info.RejectedHCPs ?? new List<string>()).Append(request.HcpUserId))
                        if (tried != null && !request.RejectedHcps.Contains(tried))
                            request.RejectedHcps.Add(tried);
                    Assign(state, request);
                }
                return Http.Json(Answer(request));
            });
        }

        static ServiceRequest Add(State state, ServiceRequest request)
        {
            request.Id = state.ServiceRequests.Select(r => r.Id).DefaultIfEmpty(0).Max() + 1;
            request.Status = MedicalRequestStatus.Pending;
            request.DateCreated = DateTime.Now;
            Assign(state, request);
            state.ServiceRequests.Add(request);
            // A visit of a service that the user's subscription covers counts in this month's tracker.
            var tracker = state.CoveringTracker(request.PatientUserId, request.MedicalServiceId);
            if (tracker != null)
                tracker.Visited++;
            if (request.HcpUserId != null)
                state.Notify(request.RequesterUserId ?? request.PatientUserId, NotificationType.Service_Notification,
                    "A health care provider is assigned to your request number " + request.Id + ".");
            return request;
        }

        // The nearest active HCP within the radius not yet tried, or none.
        static void Assign(State state, ServiceRequest request)
        {
            request.HcpUserId = state.Hcps
                .Where(h => h.Active && !request.RejectedHcps.Contains(h.UserId))
                .Select(h => (h, km: DistanceKm(request.PatientLatitude, request.PatientLongitude, h.Latitude, h.Longitude)))
                .Where(x => x.km <= state.HcpRadiusKm)
                .OrderBy(x => x.km)
                .Select(x => x.h.UserId)
                .FirstOrDefault();
        }

        static RequestInfo Answer(ServiceRequest request)
        {
            var assigned = request.HcpUserId != null;
            return new RequestInfo
            {
                MedicalRequestId = assigned ? request.Id : 0,
                FamilyMemberRequestId = request.FamilyMemberId > 0 ? request.Id : 0,
                RejectedHCPs = request.RejectedHcps.ToList(),
                assignStatus = assigned,
            };
        }

        static bool IsDependantOf(State state, string dependantUserId, string sponsorUserId)
        {
            var dependant = state.UserById(dependantUserId);
            var sponsor = state.UserById(sponsorUserId);
            return dependant != null && sponsor != null && state.SponserDependants
                .Any(l => l.SponserId == sponsor.PatientId && l.DependantId == dependant.PatientId);
        }

        // The user's own requests and those for their dependants and family members.
        static IEnumerable<ServiceRequest> Visible(State state, string userId) =>
            state.ServiceRequests.Where(r => r.PatientUserId == userId || r.RequesterUserId == userId
                || (r.FamilyMemberId == 0 && IsDependantOf(state, r.PatientUserId, userId)));

        static PatientRequestInformation History(State state, ServiceRequest r)
        {
            var hcp = r.Status == MedicalRequestStatus.Pending ? null : state.Hcps.FirstOrDefault(h => h.UserId == r.HcpUserId);
            string forName;
            if (r.FamilyMemberId > 0)
            {
                var member = state.FamilyMembers.FirstOrDefault(m => m.FamilyMemberId == r.FamilyMemberId);
                forName = member == null ? null : member.FirstName + " " + member.LastName;
            }
            else
            {
                var user = state.UserById(r.PatientUserId)?.User;
                forName = user == null ? null : user.FirstName + " " + user.LastName;
            }
            return new PatientRequestInformation
            {
                MedicalServiceRequestId = r.Id,
                MedicalHistoryId = r.MedicalHistoryId,
                FeedBackId = r.FeedbackId,
                MedicalServiceName = state.MedicalServices.FirstOrDefault(s => s.MedicalServiceId == r.MedicalServiceId)?.Name,
                Status = r.Status,
                SatusBgColor = r.Status == MedicalRequestStatus.Pending ? "#FFA500"
                    : r.Status == MedicalRequestStatus.Accepted ? "#2E8B57" : "#808080",
                ForwardStatus = r.Status == MedicalRequestStatus.Accepted
                    || (r.Status == MedicalRequestStatus.Completed && r.MedicalHistoryId > 0),
                HcpUserId = hcp?.UserId,
                HcpFullName = hcp?.FullName,
                HcpPhoneNumber = hcp?.PhoneNumber,
                Qualifications = hcp?.Qualifications,
                Photo = hcp?.Photo,
                PhotoPath = hcp?.Photo,
                DateCreated = r.DateCreated,
                PatientLatitude = r.PatientLatitude,
                PatientLongitude = r.PatientLongitude,
                HcpLatitude = hcp?.Latitude ?? 0,
                HcpLongitude = hcp?.Longitude ?? 0,
                RequestType = (Enums.MedicalHistoryPatientType)(r.FamilyMemberId > 0 ? 2 : r.RequesterUserId != null ? 1 : 0),
                RequestedForFullName = forName,
                IsServiceOnProgress = r.Status == MedicalRequestStatus.Accepted,
            };
        }

        // Great-circle distance.
        public static double DistanceKm(double lat1, double lng1, double lat2, double lng2)
        {
            double Rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2)
                + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
