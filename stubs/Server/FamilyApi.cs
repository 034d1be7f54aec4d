// Stands in for the app's backend: the family area. Family members belong to the user who registered
// them; a sponsor-dependant link joins two patients once (never a patient to itself) and is seen from
// both sides: the sponsor lists it as a dependant, the dependant as a sponsor.
using ZenteTo.Models;

namespace Server
{
    public partial class State
    {
        public List<FamilyMember> FamilyMembers { get; set; } = new List<FamilyMember>();
        public List<SponserAndDependant> SponserDependants { get; set; } = new List<SponserAndDependant>();
    }

    public static class FamilyApi
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapGet("GetFamilyMembers", (HttpContext ctx) =>
            {
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                return Http.Json(state.Read(() => state.FamilyMembers.Where(m => m.PatientUserId == userId).ToList()));
            });

            api.MapPost("RegisterFamilyMember", async (HttpContext ctx) =>
            {
                var member = await Http.Body<FamilyMember>(ctx);
                var refused = Auth.Refuse(ctx, member?.PatientUserId);
                if (refused != null)
                    return refused;
                if (string.IsNullOrWhiteSpace(member.FirstName) || string.IsNullOrWhiteSpace(member.LastName))
                    return Http.Json(false);
                return Http.Json(state.Change(() =>
                {
                    member.FamilyMemberId = state.FamilyMembers.Select(m => m.FamilyMemberId).DefaultIfEmpty(0).Max() + 1;
                    member.CardNumber = "FM" + member.FamilyMemberId.ToString("D5");
                    state.FamilyMembers.Add(member);
                    return true;
                }));
            });

            api.MapPost("UpdateFamilyMember", async (HttpContext ctx) =>
            {
                var member = await Http.Body<FamilyMember>(ctx);
                var userId = Auth.UserId(ctx);
                if (userId == null)
                    return Results.StatusCode(401);
                if (member == null || string.IsNullOrWhiteSpace(member.FirstName) || string.IsNullOrWhiteSpace(member.LastName))
                    return Http.Json(false);
                return Http.Json(state.Change(() =>
                {
                    var index = state.FamilyMembers.FindIndex(m => m.FamilyMemberId == member.FamilyMemberId && m.PatientUserId == userId);
                    if (index < 0)
                        return false;
                    member.PatientUserId = userId;
                    member.CardNumber = state.FamilyMembers[index].CardNumber;
                    state.FamilyMembers[index] = member;
                    return true;
                }));
            });

            api.MapGet("GetDependantUnderSponser", (HttpContext ctx) =>
                Links(ctx, state, l => l.SponserId, l => l.DependantId));

            api.MapGet("GetSponsersOfDependent", (HttpContext ctx) =>
                Links(ctx, state, l => l.DependantId, l => l.SponserId));

            api.MapGet("GetDependantInformation", (HttpContext ctx) =>
            {
                var query = Http.Query(ctx, "query")?.Trim();
                var info = query == null ? null : state.Read(() =>
                {
                    var account = state.Users.FirstOrDefault(u =>
                        string.Equals(u.User.UserName, query, StringComparison.OrdinalIgnoreCase)
                        || (u.User.PhoneNumber != null && (u.User.PhoneNumber == query
                            || u.User.PhoneNumber.Substring(u.User.PhoneNumber.IndexOf('-') + 1) == query.TrimStart('0')))
                        || state.PatientOf(u)?.CardNumber == query);
                    return Info(state, account);
                });
                return info == null ? Results.NotFound() : Http.Json(info);
            });

            api.MapPost("AddDependant", async (HttpContext ctx) =>
            {
                var link = await Http.Body<SponserAndDependant>(ctx);
                var refused = RefusePatient(ctx, state, link?.SponserId);
                if (refused != null)
                    return refused;
                var createdBy = Auth.UserId(ctx);
                return Http.Json(state.Change(() =>
                {
                    if (link.SponserId == link.DependantId || state.UserByPatientId(link.DependantId) == null
                        || state.SponserDependants.Any(l => (l.SponserId == link.SponserId && l.DependantId == link.DependantId)
                            || (l.SponserId == link.DependantId && l.DependantId == link.SponserId)))
                        return false;
                    state.SponserDependants.Add(new SponserAndDependant
                    {
                        SponserAndDependantId = state.SponserDependants.Select(l => l.SponserAndDependantId).DefaultIfEmpty(0).Max() + 1,
                        SponserId = link.SponserId,
                        DependantId = link.DependantId,
                        DateCreated = DateTime.Now,
                        CreatedBy = createdBy,
                    });
                    return true;
                }));
            });

            // Either side may end the link.
            api.MapPost("DeleteSponserDependant", async (HttpContext ctx) =>
            {
                var link = await Http.Body<SponserAndDependant>(ctx);
                if (link == null)
                    return Results.BadRequest();
                var caller = CallerPatientId(ctx, state);
                if (caller == null)
                    return Results.StatusCode(401);
                if (caller != link.SponserId && caller != link.DependantId)
                    return Results.StatusCode(403);
                return Http.Json(state.Change(() =>
                    state.SponserDependants.RemoveAll(l => l.SponserId == link.SponserId && l.DependantId == link.DependantId) > 0));
            });

            api.MapGet("GetPatientUserId", (HttpContext ctx) =>
            {
                var account = int.TryParse(Http.Query(ctx, "patientId"), out var patientId)
                    ? state.Read(() => state.UserByPatientId(patientId)) : null;
                return account == null ? Results.NotFound() : Http.Json(account.User.Id);
            });
        }

        // The linked patients of the caller's own patient record, seen from the given side of the link.
        static IResult Links(HttpContext ctx, State state, Func<SponserAndDependant, int> mine, Func<SponserAndDependant, int> other)
        {
            int.TryParse(Http.Query(ctx, "patientId"), out var patientId);
            var refused = RefusePatient(ctx, state, patientId);
            if (refused != null)
                return refused;
            return Http.Json(state.Read(() => state.SponserDependants.Where(l => mine(l) == patientId)
                .Select(l => Info(state, state.UserByPatientId(other(l)))).Where(i => i != null).ToList()));
        }

        static DependantInformation Info(State state, UserAccount account)
        {
            var patient = state.PatientOf(account);
            if (patient == null)
                return null;
            return new DependantInformation
            {
                PatientId = patient.PatientId,
                UserId = account.User.Id,
                FullName = patient.FirstName + " " + patient.LastName,
                PhoneNumber = account.User.PhoneNumber,
                CardNumber = patient.CardNumber,
            };
        }

        static int? CallerPatientId(HttpContext ctx, State state)
        {
            var userId = Auth.UserId(ctx);
            return userId == null ? null : state.Read(() => state.UserById(userId)?.PatientId);
        }

        // null when the call's token is the given patient's; else 401 (no valid token) or 403.
        static IResult RefusePatient(HttpContext ctx, State state, int? patientId)
        {
            var caller = CallerPatientId(ctx, state);
            if (caller == null)
                return Results.StatusCode(401);
            return caller == patientId ? null : Results.StatusCode(403);
        }
    }
}
