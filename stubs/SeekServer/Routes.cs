// Stands in for the game's server: the routes, one for each call of the app's API class, each doing the
// plain thing with its input on the in-memory data. Every route but auth/* needs "Authorization: Token <t>"
// with a token that a sign-in handed out (or the seed's "tokens").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace SeekServer
{
    public partial class Server
    {
        /// <summary>Groups per page; the seed holds more, so the first page has a next URL.</summary>
        public const int PageSize = 3;

        /// <summary>How far from the asked location AR points are listed.</summary>
        public const double NearbyMeters = 5000;

        public const int BoostMinutes = 30;

        private static readonly HashSet<string> ApiRoots = new HashSet<string>
        {
            "auth", "users", "interests", "follows", "blocks", "posts", "media", "inventory", "fragment-groups",
            "cashouts", "market", "groups", "stats", "competitions", "arpoints", "devices"
        };

        private static readonly string[] PublicUserFields =
            { "id", "name", "nickname", "bio", "profile_image", "banner_image", "branded_color" };

        private static readonly string[] EditableUserFields =
        {
            "name", "nickname", "bio", "birthdate", "gender", "email", "cash_out_email", "mailing_line_1",
            "mailing_line_2", "mailing_city", "mailing_province", "mailing_postal_code", "mailing_country",
            "profile_image", "banner_image", "branded_color"
        };

        private static readonly Dictionary<string, string> ReactionNames = new Dictionary<string, string>
        {
            ["😃"] = "happy", ["😢"] = "cry", ["😠"] = "mad", ["😲"] = "shocked"
        };

        private JToken Api(HttpListenerRequest request, string[] p, byte[] input)
        {
            var method = request.HttpMethod;
            var body = method != "GET" && input.Length > 0 && p[0] != "media"
                ? JObject.Parse(System.Text.Encoding.UTF8.GetString(input))
                : new JObject();
            if (p[0] == "auth" && method == "POST" && p.Length == 2)
            {
                switch (p[1])
                {
                    case "login": return Login(body);
                    case "signup": return SignUp(body);
                    case "facebook": return Facebook(body);
                    case "password-reset": return PasswordReset(body);
                }
            }
            if (p[0] == "auth") throw new ApiError(404, "Not found: " + method + " " + string.Join("/", p));
            var me = SignedIn(request);
            var q = request.QueryString;
            var route = method + " " + string.Join("/", p.Select((s, i) => i % 2 == 1 ? "*" : s));
            var id = p.Length > 1 ? (p[1] == "me" ? me : p[1]) : null;
            switch (route)
            {
                case "GET users/*": return UserOut(Need("users", id, "user"), me);
                case "PATCH users/*": return SaveProfile(me, id, body);
                case "PUT users/*/interests": return SaveInterests(me, id, body);
                case "GET users/*/stats": Need("users", id, "user"); return StatsOf(id);
                case "GET interests": return List("interests");
                case "GET follows": return new JArray(Rows("follows").Where(f => S(f, "user") == me).Select(FollowOut));
                case "GET follows/*" when p[1] == "followers":
                    return new JArray(Rows("follows").Where(f => S(f, "target") == me).Select(FollowOut));
                case "POST follows": return AddFollow(me, S(body, "target"));
                case "DELETE follows/*": return Remove("follows", Need("follows", id, "follow"), me, "user", "target");
                case "POST blocks": return AddBlock(me, S(body, "blocked_user"));
                case "DELETE blocks/*": return Remove("blocks", Need("blocks", id, "block"), me, "user");
                case "GET posts": return Posts(me, q["user"]);
                case "POST posts": return AddPost(me, body);
                case "DELETE posts/*": return DeletePost(me, Need("posts", id, "post"));
                case "POST media": return Upload(me, input);
                case "GET inventory": return new JArray(Inventory(me).Children<JObject>().Select(item => ItemOut(item, me)));
                case "DELETE inventory/*":
                    return Remove(Inventory(me), Held(me, id) ?? throw new ApiError(404, "You have no " + id + "."));
                case "POST inventory/*" when p[1] == "redeem": return Redeem(me, body);
                case "POST fragment-groups/*/assemble": return Assemble(me, Need("fragment_groups", id, "fragment set"));
                case "POST cashouts": return CashOut(me, S(body, "amount"));
                case "GET market": return List("markets");
                case "POST market/*" when p[1] == "purchase": return Purchase(me, S(body, "offer_id"));
                case "GET groups": return GroupPage(me, q["search"], int.TryParse(q["page"], out var page) ? page : 1);
                case "POST groups/*/join": return JoinGroup(me, Need("groups", id, "group"));
                case "POST groups/*/leave":
                    var left = Need("groups", id, "group");
                    Members(left).Where(m => (string)m == me).ToList().ForEach(m => m.Remove());
                    return GroupOut(left, me);
                case "GET stats/*" when p[1] == "global": return Data["global_stats"];
                case "GET competitions": return List("competitions");
                case "GET arpoints":
                    var (lat, lon) = LatLon(q["lat"], q["lon"]);
                    return new JArray(Rows("ar_points").Where(pt => Meters(pt, lat, lon) <= NearbyMeters).Select(PointOut));
                case "GET arpoints/*/contents":
                    return new JArray(Need("ar_points", id, "AR point")["contents"].Select(c => LootOut(S(c, "loot"), me)));
                case "POST arpoints/*/boost": return Boost(Need("ar_points", id, "AR point"));
                case "POST arpoints/*/open": return Open(me, Need("ar_points", id, "AR point"));
                case "POST devices": return RegisterDevice(me, S(body, "registration_id"));
            }
            throw new ApiError(404, "Not found: " + method + " " + string.Join("/", p));
        }

        // ----- data helpers -----

        private JArray List(string name) => (JArray)(Data[name] ?? (Data[name] = new JArray()));

        private JObject Map(string name) => (JObject)(Data[name] ?? (Data[name] = new JObject()));

        private IEnumerable<JObject> Rows(string name) => List(name).Children<JObject>();

        private JObject Find(string list, string id) => Rows(list).FirstOrDefault(o => S(o, "id") == id);

        private JObject Need(string list, string id, string what) =>
            Find(list, id) ?? throw new ApiError(404, "No such " + what + ": " + id);

        private static string S(JToken o, string key) =>
            o?[key] == null || o[key].Type == JTokenType.Null ? "" : (string)o[key];

        private static bool Same(JToken t, string s) =>
            !string.IsNullOrEmpty(s) && string.Equals((string)t, s, StringComparison.OrdinalIgnoreCase);

        private static bool LooksLikeEmail(string s) =>
            s.IndexOf('@') > 0 && s.LastIndexOf('.') > s.IndexOf('@') + 1 && !s.Contains(' ');

        private static string Now(double minutes = 0) =>
            DateTime.UtcNow.AddMinutes(minutes).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        private string NewId(string prefix)
        {
            var n = (int?)Data["_next_id"] ?? 100;
            Data["_next_id"] = n + 1;
            return prefix + "-" + n;
        }

        private static JObject Message(string text) => new JObject { ["message"] = text };

        private JToken Remove(string list, JObject row, string me, params string[] ownerKeys)
        {
            if (!ownerKeys.Any(k => S(row, k) == me))
            {
                throw new ApiError(403, "That isn't yours to remove.");
            }
            return Remove(List(list), row);
        }

        private static JToken Remove(JArray list, JToken row)
        {
            list.Remove(row);
            return Message("Removed.");
        }

        // ----- sign-in -----

        private JObject Tokens => Map("tokens");

        private string SignedIn(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            var token = header.StartsWith("Token ") ? header.Substring(6).Trim() : header.Trim();
            var id = token.Length > 0 ? (string)Tokens[token] : null;
            if (id == null || Find("users", id) == null)
            {
                throw new ApiError(401, "Please sign in again.");
            }
            return id;
        }

        private JObject Session(JObject user)
        {
            var token = Guid.NewGuid().ToString("N");
            Tokens[token] = user["id"];
            return new JObject { ["id"] = user["id"], ["token"] = token };
        }

        private JToken Login(JObject body)
        {
            var login = S(body, "email").Trim();
            var user = Rows("users").FirstOrDefault(u => Same(u["email"], login) || Same(u["nickname"], login));
            if (user == null || S(user, "password") == "" || S(user, "password") != S(body, "password"))
            {
                throw new ApiError(400, "Wrong e-mail or password.");
            }
            return Session(user);
        }

        private void CheckFree(string email, string nickname, string self)
        {
            foreach (var user in Rows("users").Where(u => S(u, "id") != self))
            {
                if (Same(user["email"], email)) throw new ApiError(400, "That e-mail is already in use.");
                if (Same(user["nickname"], nickname)) throw new ApiError(400, "That username is already taken.");
            }
        }

        private JToken SignUp(JObject body)
        {
            var email = S(body, "email").Trim();
            var username = S(body, "username").Trim();
            if (email == "" || username == "" || S(body, "password") == "")
            {
                throw new ApiError(400, "E-mail, password and username are all needed.");
            }
            if (!LooksLikeEmail(email)) throw new ApiError(400, "Please enter a valid e-mail.");
            CheckFree(email, username, null);
            var user = new JObject(EditableUserFields.Select(k => new JProperty(k, "")));
            user["id"] = NewId("user");
            user["email"] = email;
            user["password"] = S(body, "password");
            user["name"] = username;
            user["nickname"] = username;
            user["interests"] = new JArray();
            user["is_brivira_manager"] = false;
            List("users").Add(user);
            var session = Session(user);
            session["user"] = UserOut(user, S(user, "id"));
            return session;
        }

        /// <summary>
        /// The sign-in is checked only by matching the sent token against a user's stored
        /// facebook_token; nothing is asked of Facebook itself.
        /// </summary>
        private JToken Facebook(JObject body)
        {
            var token = S(body, "token");
            var user = Rows("users").FirstOrDefault(u => token != "" && S(u, "facebook_token") == token)
                       ?? throw new ApiError(401, "This Facebook sign-in could not be verified.");
            var email = S(body, "email").Trim();
            var username = S(body, "username").Trim();
            if (S(user, "email") == "")
            {
                if (email == "") return new JObject { ["requiresEmail"] = true };
                if (!LooksLikeEmail(email)) throw new ApiError(400, "Please enter a valid e-mail.");
                CheckFree(email, null, S(user, "id"));
                user["email"] = email;
            }
            if (S(user, "nickname") == "")
            {
                if (username == "") return new JObject { ["requiresUsername"] = true };
                CheckFree(null, username, S(user, "id"));
                user["nickname"] = username;
            }
            return Session(user);
        }

        /// <summary>
        /// Nothing is mailed here: the request is only added to password_resets with its time,
        /// although the reply says an e-mail is on its way.
        /// </summary>
        private JToken PasswordReset(JObject body)
        {
            var email = S(body, "email").Trim();
            if (!Rows("users").Any(u => Same(u["email"], email)))
            {
                throw new ApiError(404, "No account uses the e-mail " + email + ".");
            }
            List("password_resets").Add(new JObject { ["email"] = email, ["requested_at"] = Now() });
            return Message("A password reset e-mail is on its way.");
        }

        // ----- users -----

        private string FollowIdOf(string me, string target) =>
            (string)Rows("follows").FirstOrDefault(f => S(f, "user") == me && S(f, "target") == target)?["id"];

        private JObject Minimal(string userId, string followId)
        {
            var user = Find("users", userId) ?? new JObject { ["id"] = userId };
            var o = new JObject(PublicUserFields.Select(k => new JProperty(k, user[k])));
            o["follow_id"] = followId;
            return o;
        }

        private JObject UserOut(JObject user, string me)
        {
            if (S(user, "id") != me) return Minimal(S(user, "id"), FollowIdOf(me, S(user, "id")));
            var o = (JObject)user.DeepClone();
            o.Remove("password");
            o.Remove("facebook_token");
            return o;
        }

        private JToken SaveProfile(string me, string id, JObject body)
        {
            if (id != me) throw new ApiError(403, "You can only change your own profile.");
            var user = Need("users", me, "user");
            var email = S(body, "email");
            var cashOutEmail = S(body, "cash_out_email");
            if (email != "" && !LooksLikeEmail(email)) throw new ApiError(400, "Please enter a valid e-mail.");
            if (cashOutEmail != "" && !LooksLikeEmail(cashOutEmail))
            {
                throw new ApiError(400, "Please enter a valid cash-out e-mail.");
            }
            CheckFree(email, S(body, "nickname"), me);
            foreach (var key in EditableUserFields.Where(k => body[k] != null && body[k].Type != JTokenType.Null))
            {
                if (key != "email" || email != "") user[key] = S(body, key);
            }
            return UserOut(user, me);
        }

        private JToken SaveInterests(string me, string id, JObject body)
        {
            if (id != me) throw new ApiError(403, "You can only change your own interests.");
            var ids = (body["interests"] as JArray ?? throw new ApiError(400, "No interests were sent."))
                .Select(t => (int)t).Distinct().ToList();
            var unknown = ids.FirstOrDefault(i => !Rows("interests").Any(x => (int)x["id"] == i));
            if (unknown != 0) throw new ApiError(400, "Unknown interest: " + unknown);
            var user = Need("users", me, "user");
            user["interests"] = new JArray(ids);
            return UserOut(user, me);
        }

        private JObject StatsOf(string userId)
        {
            var all = Map("user_stats");
            return (JObject)(all[userId] ?? (all[userId] = Data["new_user_stats"].DeepClone()));
        }

        // ----- follows, blocks -----

        private JObject FollowOut(JObject f) => new JObject
        {
            ["id"] = f["id"],
            ["user"] = Minimal(S(f, "user"), S(f, "id")),
            ["target"] = Minimal(S(f, "target"), S(f, "id"))
        };

        private JToken AddFollow(string me, string target)
        {
            Need("users", target, "user");
            if (target == me) throw new ApiError(400, "You can't follow yourself.");
            if (FollowIdOf(me, target) != null) throw new ApiError(400, "You already follow this user.");
            var follow = new JObject { ["id"] = NewId("follow"), ["user"] = me, ["target"] = target, ["created_at"] = Now() };
            List("follows").Add(follow);
            return FollowOut(follow);
        }

        private JToken AddBlock(string me, string target)
        {
            Need("users", target, "user");
            if (target == me) throw new ApiError(400, "You can't block yourself.");
            var block = Rows("blocks").FirstOrDefault(b => S(b, "user") == me && S(b, "blocked_user") == target);
            if (block == null)
            {
                block = new JObject { ["id"] = NewId("block"), ["user"] = me, ["blocked_user"] = target };
                List("blocks").Add(block);
            }
            return new JObject { ["id"] = block["id"], ["blocked_user"] = Minimal(target, FollowIdOf(me, target)) };
        }

        // ----- posts, media -----

        private JObject PostOut(JObject post, string me)
        {
            var o = (JObject)post.DeepClone();
            var reactions = post["reactions"] as JArray ?? new JArray();
            o.Remove("reactions");
            o["user_id"] = post["user"];
            o["user"] = Minimal(S(post, "user"), FollowIdOf(me, S(post, "user")));
            o["reaction_aggregates"] = new JObject(ReactionNames.Select(r =>
                new JProperty(r.Value, reactions.Count(x => S(x, "reaction") == r.Key))));
            o["requesting_user_reaction"] = reactions.FirstOrDefault(x => S(x, "user") == me)?["reaction"];
            return o;
        }

        private JToken Posts(string me, string userId)
        {
            var blocked = Rows("blocks").Where(b => S(b, "user") == me).Select(b => S(b, "blocked_user")).ToList();
            return new JArray(Rows("posts")
                .Where(p => !blocked.Contains(S(p, "user")) && (string.IsNullOrEmpty(userId) || S(p, "user") == userId))
                .OrderByDescending(p => (bool?)p["is_sticky"] ?? false)
                .ThenByDescending(p => S(p, "created_at"))
                .Select(p => PostOut(p, me)));
        }

        private JToken AddPost(string me, JObject body)
        {
            if (S(body, "text") == "" && S(body, "media_url") == "")
            {
                throw new ApiError(400, "A post needs some text or media.");
            }
            var post = new JObject
            {
                ["id"] = NewId("post"), ["user"] = me, ["text"] = S(body, "text"), ["media_url"] = S(body, "media_url"),
                ["media_content_type"] = S(body, "media_content_type") == "" ? "none" : S(body, "media_content_type"),
                ["ar_link"] = S(body, "ar_link"), ["is_sticky"] = false, ["created_at"] = Now(), ["reactions"] = new JArray()
            };
            List("posts").Add(post);
            return PostOut(post, me);
        }

        private JToken DeletePost(string me, JObject post)
        {
            var manager = (bool?)Find("users", me)["is_brivira_manager"] ?? false;
            if (S(post, "user") != me && !manager) throw new ApiError(403, "You can only delete your own posts.");
            return Remove(List("posts"), post);
        }

        /// <summary>
        /// The image is kept only in memory, in Uploads, and its URL points back at this server's
        /// media path.
        /// </summary>
        private JToken Upload(string me, byte[] image)
        {
            if (image.Length == 0) throw new ApiError(400, "No image was sent.");
            var name = NewId("image") + (ImageType(image) == "image/png" ? ".png" : ".jpg");
            Uploads[name] = image;
            var media = new JObject { ["user"] = me, ["url"] = BaseUrl + "media/" + name };
            List("media").Add(media);
            return media;
        }

        // ----- inventory, loot -----

        private JObject LootType(string internalName) =>
            Rows("loot_types").FirstOrDefault(l => S(l, "internal_name") == internalName)
            ?? throw new ApiError(404, "No such loot: " + internalName);

        private JArray Inventory(string userId)
        {
            var all = Map("inventories");
            return (JArray)(all[userId] ?? (all[userId] = new JArray()));
        }

        private JObject Held(string userId, string loot) =>
            Inventory(userId).Children<JObject>().FirstOrDefault(i => S(i, "loot") == loot);

        private int Amount(string userId, string loot) => (int?)Held(userId, loot)?["amount"] ?? 0;

        private JObject Give(string userId, string loot, int amount)
        {
            LootType(loot);
            var item = Held(userId, loot);
            if (item == null)
            {
                item = new JObject { ["loot"] = loot, ["amount"] = 0, ["unused_codes"] = new JArray() };
                Inventory(userId).Add(item);
            }
            item["amount"] = (int)item["amount"] + amount;
            return new JObject { ["loot_type"] = LootOut(loot, userId), ["amount"] = amount, ["unused_codes"] = new JArray() };
        }

        private void Take(string userId, string loot, int amount)
        {
            var item = Held(userId, loot);
            item["amount"] = (int)item["amount"] - amount;
            if ((int)item["amount"] <= 0) item.Remove();
        }

        private JObject ItemOut(JObject item, string userId) => new JObject
        {
            ["loot_type"] = LootOut(S(item, "loot"), userId),
            ["amount"] = item["amount"],
            ["unused_codes"] = item["unused_codes"] ?? new JArray()
        };

        /// <summary>The loot type as the app reads it; a fragment's group lists the user's won and missing pieces.</summary>
        private JObject LootOut(string internalName, string userId)
        {
            var o = (JObject)LootType(internalName).DeepClone();
            o.Remove("satchel_contents");
            var groupId = S(o, "group");
            o.Remove("group");
            if (groupId == "") return o;
            var fragments = Rows("loot_types").Where(l => S(l, "group") == groupId).OrderBy(l => (int?)l["fragment_order"]);
            var fields = new[] { "name", "internal_name", "description", "icon_url", "external_url_1", "external_url_2", "fragment_order" };
            JObject Fragment(JObject f) => new JObject(fields.Select(k => new JProperty(k, f[k])));
            o["group"] = new JObject
            {
                ["id"] = groupId,
                ["name"] = Need("fragment_groups", groupId, "fragment set")["name"],
                ["won"] = new JArray(fragments.Where(f => Amount(userId, S(f, "internal_name")) > 0).Select(f =>
                    new JObject { ["loot_type"] = Fragment(f), ["amount"] = Amount(userId, S(f, "internal_name")) })),
                ["missing"] = new JArray(fragments.Where(f => Amount(userId, S(f, "internal_name")) == 0).Select(Fragment))
            };
            return o;
        }

        private JToken Redeem(string me, JObject body)
        {
            var name = S(body, "internal_name");
            var code = S(body, "code");
            var loot = LootType(name);
            var item = Held(me, name) ?? throw new ApiError(400, "You have no " + S(loot, "name") + " to redeem.");
            var pathway = S(loot, "redemption_pathway").ToLowerInvariant();
            var prizes = new JArray();
            switch (pathway)
            {
                case "satchel":
                    Take(me, name, 1);
                    foreach (var content in loot["satchel_contents"] ?? new JArray())
                    {
                        prizes.Add(Give(me, S(content, "loot"), (int)content["amount"]));
                    }
                    break;
                case "global_code" when code != S(loot, "global_code"):
                    throw new ApiError(400, "That code does not belong to " + S(loot, "name") + ".");
                case "unique_codes":
                    var unused = (item["unused_codes"] as JArray)?.FirstOrDefault(c => (string)c == code)
                                 ?? throw new ApiError(400, "That code was already used or is not yours.");
                    unused.Remove();
                    Take(me, name, 1);
                    break;
                case "global_code":
                case "mail":
                case "cashier":
                    Take(me, name, 1);
                    break;
                default:
                    throw new ApiError(400, S(loot, "name") + " can't be redeemed.");
            }
            List("redemptions").Add(new JObject
            {
                ["user"] = me, ["internal_name"] = name, ["pathway"] = pathway, ["code"] = code, ["redeemed_at"] = Now()
            });
            return prizes;
        }

        private JToken Assemble(string me, JObject group)
        {
            var fragments = Rows("loot_types").Where(l => S(l, "group") == S(group, "id")).ToList();
            if (fragments.Count == 0 || fragments.Any(f => Amount(me, S(f, "internal_name")) < 1))
            {
                throw new ApiError(400, "You don't have all the fragments of " + S(group, "name") + " yet.");
            }
            fragments.ForEach(f => Take(me, S(f, "internal_name"), 1));
            return new JArray(Give(me, S(group, "prize"), 1));
        }

        /// <summary>
        /// No payment is made: the cents leave the user's cash and the request is only stored in
        /// cashouts.
        /// </summary>
        private JToken CashOut(string me, string amountText)
        {
            if (!decimal.TryParse(amountText.Trim().TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture, out var dollars)
                || dollars <= 0)
            {
                throw new ApiError(400, "Please enter the amount in dollars, for example 5.00.");
            }
            if (dollars < 5m) throw new ApiError(400, "The minimum cash-out is $5.00.");
            var cents = (int)Math.Round(dollars * 100);
            if (Amount(me, "cash") < cents) throw new ApiError(400, "You don't have that much cash.");
            var email = S(Find("users", me), "cash_out_email");
            if (email == "") throw new ApiError(400, "Please add your cash-out e-mail to your profile first.");
            Take(me, "cash", cents);
            var cashOut = new JObject
            {
                ["id"] = NewId("cashout"), ["user"] = me, ["amount"] = cents, ["email"] = email, ["requested_at"] = Now()
            };
            List("cashouts").Add(cashOut);
            return cashOut;
        }

        private JToken Purchase(string me, string offerId)
        {
            var offer = Rows("markets").SelectMany(m => m["offers"].Children<JObject>()).FirstOrDefault(o => S(o, "id") == offerId)
                        ?? throw new ApiError(404, "That offer is no longer available.");
            var price = (int)offer["sell_loot_amount"];
            if (Amount(me, S(offer, "sell_loot")) < price)
            {
                throw new ApiError(400, "Not enough " + S(LootType(S(offer, "sell_loot")), "name") + " to complete this offer.");
            }
            Take(me, S(offer, "sell_loot"), price);
            return new JArray(Give(me, S(offer, "buy_loot"), (int)offer["buy_loot_amount"]));
        }

        // ----- groups -----

        private JArray Members(JObject group) => (JArray)(group["members"] ?? (group["members"] = new JArray()));

        private JObject GroupOut(JObject group, string me) => new JObject
        {
            ["id"] = group["id"], ["name"] = group["name"], ["image_url"] = group["image_url"], ["points"] = group["points"],
            ["rank"] = Rows("groups").Count(g => (int)g["points"] > (int)group["points"]) + 1,
            ["joined"] = Members(group).Any(m => (string)m == me)
        };

        private JToken GroupPage(string me, string search, int page)
        {
            page = Math.Max(page, 1);
            var found = Rows("groups")
                .Where(g => string.IsNullOrWhiteSpace(search) || S(g, "name").IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(g => (int)g["points"]).ToList();
            var query = string.IsNullOrWhiteSpace(search) ? "" : "search=" + Uri.EscapeDataString(search) + "&";
            string Link(int n) => BaseUrl + "groups/?" + query + "page=" + n;
            return new JObject
            {
                ["count"] = found.Count,
                ["next"] = found.Count > page * PageSize ? Link(page + 1) : null,
                ["previous"] = page > 1 ? Link(page - 1) : null,
                ["results"] = new JArray(found.Skip((page - 1) * PageSize).Take(PageSize).Select(g => GroupOut(g, me)))
            };
        }

        private JToken JoinGroup(string me, JObject group)
        {
            var current = Rows("groups").FirstOrDefault(g => Members(g).Any(m => (string)m == me));
            if (current != null && current != group)
            {
                throw new ApiError(400, "Leave " + S(current, "name") + " before joining another group.");
            }
            if (current == null) Members(group).Add(me);
            return GroupOut(group, me);
        }

        // ----- AR points -----

        private static (double, double) LatLon(string lat, string lon) =>
            (double.Parse(lat ?? throw new ApiError(400, "A location (lat, lon) is needed."), CultureInfo.InvariantCulture),
                double.Parse(lon ?? throw new ApiError(400, "A location (lat, lon) is needed."), CultureInfo.InvariantCulture));

        private static double Meters(JObject point, double lat, double lon)
        {
            double Rad(double d) => d * Math.PI / 180;
            var pLat = (double)point["location"]["latitude"];
            var pLon = (double)point["location"]["longitude"];
            var a = Math.Pow(Math.Sin(Rad(pLat - lat) / 2), 2)
                    + Math.Cos(Rad(lat)) * Math.Cos(Rad(pLat)) * Math.Pow(Math.Sin(Rad(pLon - lon) / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }

        private static JObject PointOut(JObject point)
        {
            var o = (JObject)point.DeepClone();
            o.Remove("contents");
            if (string.CompareOrdinal(S(o, "boost_expires"), Now()) <= 0) o["boost_expires"] = null;
            return o;
        }

        private JToken Boost(JObject point)
        {
            if (string.CompareOrdinal(S(point, "boost_expires"), Now()) > 0)
            {
                throw new ApiError(400, "This chest is already boosted.");
            }
            point["boost_expires"] = Now(BoostMinutes);
            return PointOut(point);
        }

        private JToken Open(string me, JObject point)
        {
            var loot = new JArray(point["contents"].Select(c => Give(me, S(c, "loot"), (int)c["amount"])));
            var type = S(point["type"], "internal_name");
            var coins = point["contents"].Where(c => S(c, "loot") == "coin").Sum(c => (int)c["amount"]);
            var stats = StatsOf(me);
            stats["num_chest_opened"] = (int)stats["num_chest_opened"] + 1;
            stats["coins_collected"] = (int)stats["coins_collected"] + coins;
            Count((JArray)stats["agg_chest_opened"], "count", type);
            var global = (JObject)Data["global_stats"];
            global["total_chests_ever_opened"] = (int)global["total_chests_ever_opened"] + 1;
            global["total_coins_ever_given"] = (int)global["total_coins_ever_given"] + coins;
            Count((JArray)global["total_chests_opened_by_type"], "total", type);
            return loot;
        }

        private static void Count(JArray counts, string field, string type)
        {
            var row = counts.Children<JObject>().FirstOrDefault(r => S(r, "type") == type);
            if (row == null) counts.Add(row = new JObject { ["type"] = type, [field] = 0 });
            row[field] = (int)row[field] + 1;
        }

        /// <summary>
        /// Registering only stores the id, dropping any earlier row with the same id; no push is
        /// ever sent from here.
        /// </summary>
        private JToken RegisterDevice(string me, string registrationId)
        {
            if (registrationId == "") throw new ApiError(400, "No registration id was sent.");
            Rows("devices").Where(d => S(d, "registration_id") == registrationId).ToList().ForEach(d => d.Remove());
            var device = new JObject { ["user"] = me, ["registration_id"] = registrationId, ["registered_at"] = Now() };
            List("devices").Add(device);
            return device;
        }
    }
}
