#!/usr/bin/env python3
"""Stand-in for the appeals web service ("Система обращений", СО) that VeldeLin's SoCore,
AppealsDownloader, SoTester and the program's DictionariesUpdaterTask talk to.

Written from the client's side of the contract only. It serves HTTPS on 127.0.0.1 under
/openapi/, checks clientId, timestamp and HMAC-SHA1 signature of every request, keeps the
organisations' appeals and the requests/answers between organisations in memory (seeded from
data/seed.json, where "today-N" means N days ago, "today--N" N days ahead), changes them by the operations it receives
and answers the reference dictionaries (nsi) from data/nsi.json.

    python3 service.py --port 8443 --cert .cert/cert.pem --key .cert/key.pem
"""
import argparse, base64, datetime as dt, hashlib, hmac, json, os, ssl, sys, uuid
from http.server import HTTPServer, BaseHTTPRequestHandler

HERE = os.path.dirname(os.path.abspath(__file__))
FMT, ISO = "%Y-%m-%d %H:%M:%S", "%Y-%m-%dT%H:%M:%S"
AUTH = ("timestamp", "clientId", "signature")
FINAL = {1, 2, 3, 4, 5, 10, 11, 13, 14, 16, 17, 18, 19}  # после них операции не принимаются


class Fail(Exception):
    def __init__(self, status, body):
        self.status, self.body = status, body


def load(name):
    with open(os.path.join(HERE, "data", name), encoding="utf-8") as f:
        return json.load(f)


def dated(v):
    if isinstance(v, dict):
        return {k: dated(x) for k, x in v.items()}
    if isinstance(v, list):
        return [dated(x) for x in v]
    if isinstance(v, str) and v.startswith("today-"):
        return (dt.datetime.now() - dt.timedelta(days=int(v[6:]))).strftime(ISO)
    return v


SEED = dated(load("seed.json"))
ORGS = {o["clientId"].lower(): o for o in SEED["orgs"]}
APPEALS = SEED["appeals"]          # SO_Appeal + "_orgs" (УНП адресатов) + "_unloaded" (УНП, подтвердивших выгрузку)
NSI = {k.lower(): v for k, v in load("nsi.json").items()}
ZO, PERSONS, MISSIONS = [], [], []  # запросы/ответы между организациями, ЛПУП, поручения на контроль


def now():
    return dt.datetime.now().strftime(ISO)


def get(d, key):  # имена полей клиент пишет то с большой, то с малой буквы
    return next((v for k, v in (d or {}).items() if k.lower() == key.lower()), None)


def required(d, *keys):
    missing = {k: [f"Поле {k} обязательно"] for k in keys if get(d, k) in (None, "", [])}
    if missing:
        raise Fail(400, {"code": 400, "errors": missing})


def when(s):
    try:
        return dt.datetime.strptime(s[:19].replace("T", " "), FMT) if s else None
    except ValueError:
        raise Fail(400, {"code": 400, "errors": f"Неверный формат даты: {s}"})


def auth(body):
    org = ORGS.get(str(body.get("clientId") or "").lower())
    if org is None:
        raise Fail(401, {"code": 401, "errors": "Неизвестный clientId"})
    ts = body.get("timestamp") or ""
    try:
        t = dt.datetime.strptime(ts, ISO + "Z")
    except ValueError:
        raise Fail(400, {"code": 400, "errors": "Неверный формат timestamp"})
    if t > dt.datetime.utcnow() + dt.timedelta(seconds=5):
        raise Fail(400, {"code": 400, "errors": "Значение timestamp превышает нынешнюю дату сервера"})
    sig = base64.b64encode(hmac.new(org["key"].encode(), (ts + body["clientId"]).encode(), hashlib.sha1).digest()).decode()
    if not hmac.compare_digest(sig, str(body.get("signature") or "")):
        raise Fail(401, {"code": 401, "errors": "Неверная подпись запроса"})
    return org


def public(a):
    return {k: v for k, v in a.items() if not k.startswith("_")}


def org_info(o):
    return {"unp": o["unp"], "fullNameRus": o["fullNameRus"], "fullNameBy": o["fullNameBy"]}


def org_by_unp(unp):
    o = next((o for o in ORGS.values() if o["unp"] == unp), None)
    if o is None:
        raise Fail(400, {"code": 404, "message": f"Организация с УНП {unp} не найдена"})
    return o


def find(org, num):
    a = next((a for a in APPEALS if a["AppealDetails"]["IdentificationNumber"] == num and org["unp"] in a["_orgs"]), None)
    if a is None:
        raise Fail(400, {"code": 404, "message": f"Обращение {num} не найдено"})
    return a


def in_files(*lists):  # UploadFile / SO_Out_File / OutReportFile -> SO_In_File
    return [{"FileName": get(f, "FileName"), "FileExtension": get(f, "FileExtension"),
             "Content": get(f, "FileContent"), "FileSignature": get(f, "FileSignature")}
            for l in lists for f in (l if isinstance(l, list) else [l] if l else [])]


def operation(org, b, to_status, done):
    required(b, "regNumber")
    a = find(org, get(b, "regNumber"))
    ad = a["AppealDetails"]
    if ad["AppealStatusCode"] in FINAL:
        raise Fail(400, {"code": 409, "message": f"Обращение {ad['IdentificationNumber']} имеет конечный статус {ad['AppealStatusCode']}"})
    if to_status is not None:
        ad["AppealStatusCode"] = to_status
    done(a, ad)
    return {"code": 200, "message": "Операция выполнена", "regnum": ad["IdentificationNumber"]}


def registration(org, b):
    required(b, "regNumber", "RegistrationNumberSED")
    a = find(org, b["regNumber"])
    ad = a["AppealDetails"]
    if ad["AppealStatusCode"] != 9:
        raise Fail(400, {"code": 409, "message": f"Обращение {b['regNumber']} не в статусе «Подано» (статус {ad['AppealStatusCode']})"})
    ad.update(AppealStatusCode=7, RegistrationNumberSED=b["RegistrationNumberSED"], AppealRegistrationDateTime=now(),
              ReAppealIndex=b.get("reAppealIndex", False), ReReasonTypes=[str(x) for x in b.get("reReasonTypes") or []],
              PreviousAppealRegNum=b.get("previousAppealRegNum") or [])
    return {"code": 200, "message": "Обращение зарегистрировано", "regnum": b["regNumber"]}


def complete(a, ad, b):
    late = ad.get("ExecutionPeriod") and when(ad["ExecutionPeriod"]) < dt.datetime.now()
    ad.update(AppealStatusCode=14 if late else 13, ResponseRegistrationNumber=b.get("responseRegistrationNumber"),
              AppealConsiderationResult=b.get("AppealConsiderationResult"), AppealResponseForm=b.get("AppealResponseForm") or [],
              CaseNumber=b.get("caseNumber"), ResponseSignature=b.get("responseSignature"), ExecutionDate=now(),
              ResponseSendDate=now(), ResponseFiles=in_files(b.get("file"), b.get("responseFiles")))
    for m in MISSIONS:
        for r in m["ReOrgAppealMissionForReOrgs"]:
            if m["RegNumber"] == ad["IdentificationNumber"] and r["Unp"] in a["_orgs"]:
                r["StatusCode"] = "2"


def redirect(org, b, status):
    required(b, "regNumber", "orgsTo")
    targets = [org_by_unp(u) for u in b["orgsTo"]]

    def done(a, ad):
        tl = b.get("TransmittalLetter") or {}
        for t in targets:  # адресат получает своё обращение со статусом «Подано»
            c = json.loads(json.dumps(a))
            c.update(_orgs=[t["unp"]], _unloaded=[])
            c["AppealDetails"].update(AppealStatusCode=9, AppealOrgDate=now(), RegistrationNumberSED=None)
            APPEALS.append(c)
            c["AppealDetails"]["TransmittalLetter"].append({
                "TransmittalLetterPerson": tl.get("TransmittalLetterPerson"), "TransmittalLetterDate": tl.get("TransmittalLetterDate") or now(),
                "TransmittalLetterId": tl.get("TransmittalLetterId"), "TransmittalLetterText": tl.get("TransmittalLetterText"),
                "OrgFrom": org["unp"], "OrgTo": t["unp"], "OrgFromFullName": org["fullNameRus"], "OrgToFullName": t["fullNameRus"],
                "Signature": None, "TransmittalFiles": in_files(tl.get("TransmittalFile"), tl.get("TransmittalFiles"))})
            if b.get("IsControl"):
                c["ControlReOrgs"] = (c.get("ControlReOrgs") or []) + [{"Id": org["id"], "FullName": org["fullNameRus"], "ShortName": org["shortName"], "ReOrgControlCompleteStatus": False}]
        if b.get("IsControl"):
            MISSIONS.append({"_org": org["unp"], "CreateDate": now(), "RegNumber": ad["IdentificationNumber"],
                             "ReOrgAppealMissionForReOrgs": [{"Unp": t["unp"], "StatusCode": "1"} for t in targets]})
    return operation(org, b, 17 if b.get("isPartlyRedirect") and status == 16 else status, done)


def caps(d):  # исходящие сведения приходят camelCase, хранятся как у входящих (PascalCase)
    return {k[0].upper() + k[1:]: v for k, v in (d or {}).items() if v is not None and k not in AUTH}


def create(org, details, appeal_details, files):
    num = "IPO" + dt.date.today().strftime("%Y%m%d") + "%05d" % (len(APPEALS) + 1)
    ad = dict({"ExecutionPeriod": None, "ExecutionDate": None, "RegistrationNumberSED": None}, **caps(appeal_details))
    ad.update(IdentificationNumber=num, AppealStatusCode=int(ad.get("AppealStatusCode") or 7), IsCreatedByOrg=True,
              AppealOrgDate=now(), AppealRegistrationDateTime=now(), TransmittalLetter=[], Resolution=[])
    APPEALS.append(dict(details, AppealDetails=ad, Files=files, _orgs=[org["unp"]], _unloaded=[org["unp"]]))
    return {"code": 200, "message": "Обращение создано", "regnum": num}


def upload(org, b):
    u = b.get("UploadAppealData") or {}
    return create(org, {"IndividualDetails": u.get("IndividualDetails"), "LegalEntityDetails": u.get("LegalEntityDetails"),
                        "CollectiveDetails": u.get("CollectiveAppealUsers")}, u.get("AppealDetails"), in_files(u.get("File"), u.get("Files")))


def create_org(org, b):
    parts = {"IndividualDetails": get(b, "IndividualDetails"), "LegalEntityDetails": get(b, "legalEntityDetails"),
             "CollectiveDetails": get(b, "collectiveAppealUsers")}
    if sum(v is not None for v in parts.values()) != 1 or get(b, "AppealDetails") is None:
        raise Fail(400, {"code": 400, "message": "Должен быть указан ровно один заявитель и сведения об обращении"})
    return create(org, parts, get(b, "AppealDetails"), in_files(b.get("file"), b.get("files")))


def edit(org, b, details, applicants=None):
    required(b, "regNumber")
    a = find(org, b["regNumber"])
    a["AppealDetails"].update(caps(details))
    a.update(caps(applicants))
    return {"code": 200, "message": "Изменения сохранены"}


def edit_org(org, b):
    return edit(org, b, b.get("appealDetails"), {"IndividualDetails": b.get("individualDetails"),
                "LegalEntityDetails": b.get("legalEntityDetails"), "CollectiveDetails": b.get("collectiveAppealUsers")})


def period(org, b):
    required(b, "EditExecutionPeriod")
    when(b["EditExecutionPeriod"] + " 00:00:00")
    return operation(org, b, None, lambda a, ad: ad.update(ExecutionPeriod=b["EditExecutionPeriod"] + "T00:00:00"))


def resolution(org, b):
    r = b.get("resolution") or {}
    required(r, "RegNumber", "ResolutionContent")
    a = find(org, r["RegNumber"])
    a["AppealDetails"]["Resolution"].append({
        "Сontent": r["ResolutionContent"], "ResolutionDirectionDate": r.get("ResolutionDirectionDate"),
        "ResolutionExecutionDate": r.get("ResolutionExecutionDate"), "ResolutionResult": (r.get("SummaryResult") or {}).get("Result"),
        "IsDeleted": False, "ResolutionFiles": in_files(r.get("ResolutionFiles"))})
    return {"code": 200, "message": "Резолюция создана", "regnum": r["RegNumber"]}


def zo_item(org, to, b, content, files, sig, signer, request_id=None):
    g = str(uuid.uuid4())
    ZO.append({"id": g, "requestId": request_id, "responseId": g if request_id else None, "sender": org_info(org),
               "receiver": org_info(to), "appealRegNumber": b.get("regNumber"), "content": content,
               "contentFiles": [{"fileContent": f.get("FileContent"), "fileName": f.get("FileName"), "fileExtension": f.get("FileExtension"),
                                 "fileSignature": f.get("FileSignature")} for f in files or []],
               "createDate": now(), "signature": sig, "signerInfo": signer, "_answered": False})
    return g


def request_form(org, b):
    required(b, "regNumber", "receivers", "content")
    find(org, b["regNumber"])
    targets = [org_by_unp(r.get("unp")) for r in b["receivers"]]
    g = zo_item(org, targets[0], b, b["content"], b.get("uploadFiles"), b.get("requestSignature"), b.get("requestSignerInfo"))
    for t in targets[1:]:
        ZO.append(dict(ZO[-1], receiver=org_info(t)))
    return json.dumps(g)


def response_form(org, b):
    required(b, "requestId", "answer")
    rq = next((z for z in ZO if z["id"] == b["requestId"] and not z["requestId"] and z["receiver"]["unp"] == org["unp"]), None)
    if rq is None:
        raise Fail(400, {"code": 404, "message": f"Запрос {b['requestId']} не найден"})
    rq["_answered"] = True
    return json.dumps(zo_item(org, org_by_unp(rq["sender"]["unp"]), {"regNumber": rq["appealRegNumber"]}, b["answer"],
                              b.get("answerFiles"), b.get("answerSignature"), b.get("answerSignerInfo"), rq["id"]))


def zo_list(org, b, answers):
    since, search, mine = when(b.get("createDate")), (b.get("receiverSearch") or "").lower(), org["unp"]
    items = [z for z in ZO if bool(z["requestId"]) == answers
             and (z["receiver"]["unp"] == mine if answers or b.get("isFromOrg") is False else
                  z["sender"]["unp"] == mine if b.get("isFromOrg") else mine in (z["sender"]["unp"], z["receiver"]["unp"]))
             and (b.get("isAnswered") is None or z["_answered"] == b["isAnswered"])
             and (since is None or when(z["createDate"]) >= since)
             and (not search or any(search in (s or "").lower() for s in (*z["receiver"].values(), *z["sender"].values())))]
    page, size = max(b.get("page") or 1, 1), max(b.get("pageSize") or 100, 1)
    return {"count": len(items), "page": page, "pageSize": size, "pageCount": -(-len(items) // size),
            "items": [public(z) for z in items[(page - 1) * size:page * size]]}


def unload(org, b, short=False):
    def between(value, lo, hi):
        v = when(value)
        return (lo is None or (v is not None and v >= when(lo))) and (hi is None or (v is not None and v <= when(hi)))
    num, codes = get(b, "RegNumber"), get(b, "StatusCodes")
    res = [a for a in APPEALS if org["unp"] in a["_orgs"]
           and (not num or a["AppealDetails"]["IdentificationNumber"] == num)
           and (not codes or str(a["AppealDetails"]["AppealStatusCode"]) in [str(int(c)) for c in codes])
           and between(a["AppealDetails"].get("AppealDate"), b.get("dateStart"), b.get("dateEnd"))
           and between(a["AppealDetails"].get("AppealOrgDate"), b.get("orgDateStart"), b.get("orgDateEnd"))
           and not (b.get("OnlyNew") and org["unp"] in a["_unloaded"])]
    return [{"AppealDetails": a["AppealDetails"]} if short else public(a) for a in res]


def short_unload(org, b):
    required(b, "RegNumber")
    return unload(org, {"RegNumber": get(b, "RegNumber")}, short=True)


def confirm(org, b):
    required(b, "regNumbers")
    for a in [find(org, n) for n in b["regNumbers"]]:
        a["_unloaded"].append(org["unp"])
    return {"code": 200, "message": "Выгрузка подтверждена"}


def export(org, b):
    required(b, "RegNumber")
    a = find(org, get(b, "RegNumber"))
    return {"code": 200, "message": "", "FileName": get(b, "RegNumber"), "FileExtension": ".json",
            "Content": base64.b64encode(json.dumps(public(a), ensure_ascii=False, indent=1).encode()).decode()}


def add_person(org, b):
    required(b, "LastName", "FirstName", "Position")
    PERSONS.append(dict({k: b.get(k) for k in ("LastName", "FirstName", "MiddleName", "Position")}, _org=org["unp"], Id=len(PERSONS) + 1))
    return {"code": 200, "message": "Лицо создано", "reOrgReceptionPersonId": len(PERSONS)}


def missions(org, b):
    required(b, "DateStart", "DateEnd")
    lo, hi = when(b["DateStart"]), when(b["DateEnd"])
    return [public(m) for m in MISSIONS if m["_org"] == org["unp"] and lo <= when(m["CreateDate"]) <= hi]


ROUTES = {
    "appeal/createorg": create_org,
    "appeal/uploadappeal": upload,
    "v2/appeal/withdraw": lambda o, b: operation(o, b, 10, lambda a, ad: ad.update(
        AppealWithdrawalDate=now(), WithdrawFiles=in_files(b.get("withdrawFile"), b.get("withdrawFiles"), b.get("ReportFiles")))),
    "v2/appeal/withoutconsideration": lambda o, b: operation(o, b, 11, lambda a, ad: ad.update(
        AppealConsiderationResult=b.get("reason"), ResponseFiles=in_files(b.get("Files"), b.get("ReportFiles")))),
    "v2/appeal/complete": lambda o, b: operation(o, b, None, lambda a, ad: complete(a, ad, b)),
    "v2/appeal/redirection": lambda o, b: redirect(o, b, 16),
    "v2/appeal/redirectiontosuborg": lambda o, b: redirect(o, b, 18),
    "appeal/registration": registration,
    "appeal/confirmunloadappeals": confirm,
    "appeal/editexecutionperiod": period,
    "appeal/takeintoaccount": lambda o, b: operation(o, b, 19, lambda a, ad: ad.update(TakeIntoAccountDate=now())),
    "appealrequests/createappealrequestform": request_form,
    "appealrequests/createappealresponseform": response_form,
    "appealrequests/getrequests": lambda o, b: zo_list(o, b, False),
    "appealrequests/getresponses": lambda o, b: zo_list(o, b, True),
    "appeal/editelectronicorg": lambda o, b: edit(o, b, {k: v for k, v in b.items() if k != "regNumber"}),
    "appeal/editorg": edit_org,
    "resolution/createresolution": resolution,
    "appeal/exportappeal": export,
    "reorgreceptionperson/getreorgreceptionpersonslist": lambda o, b: [public(p) for p in PERSONS if p["_org"] == o["unp"]],
    "reorgreceptionperson/createreorgreceptionperson": add_person,
    "appealmissions/getreorgappealmissions": missions,
    "appeal/unloadjson": unload,
    "appeal/shortunloadjson": short_unload,
}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, payload, ctype="application/json; charset=utf-8"):
        data = (payload if isinstance(payload, str) else json.dumps(payload, ensure_ascii=False)).encode()
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def page(self, status, title):
        self.answer(status, f"<html><head><title>{status} {title}</title></head><body><h1>{title}</h1></body></html>", "text/html; charset=utf-8")

    def do_POST(self):
        path = self.path.split("?")[0].lower()
        if not path.startswith("/openapi/"):
            return self.page(404, "Not Found")
        path = path[len("/openapi/"):]
        route = ROUTES.get(path) or (path in NSI and (lambda o, b: NSI[path]))
        if not route:
            return self.page(404, "Not Found")
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8-sig") or "null")
            if not isinstance(body, dict):
                raise Fail(400, {"code": 400, "errors": "Тело запроса должно быть объектом JSON"})
            self.answer(200, route(auth(body), body))
        except Fail as f:
            self.answer(f.status, f.body)
        except ValueError as e:
            self.answer(400, {"code": 400, "errors": f"Неверный запрос: {e}"})
        except Exception as e:
            self.log_error("%r", e)
            self.page(500, "Internal Server Error")

    do_GET = do_POST  # справочник ReResponsibilityTypes запрашивается GET-ом с телом


def main():
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument("--port", type=int, default=8443)
    p.add_argument("--cert", default=os.path.join(HERE, ".cert", "cert.pem"))
    p.add_argument("--key", default=os.path.join(HERE, ".cert", "key.pem"))
    args = p.parse_args()
    srv = HTTPServer(("127.0.0.1", args.port), Handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(args.cert, args.key)
    srv.socket = ctx.wrap_socket(srv.socket, server_side=True)
    print(f"listening on https://127.0.0.1:{args.port}/openapi", flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    sys.exit(main())
