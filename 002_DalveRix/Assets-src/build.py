#!/usr/bin/env python3
"""Builds the bundled content (002_DalveRix/Assets) and the stand-in server's content folder
(stubs/Server/content) from content.json. Files the program decrypts are written the way
MireLio/Util/MCrypt.cs reads them: AES-128-CBC, PKCS7, UTF-8 text, base64.
Needs the `cryptography` package.  Run: python3 002_DalveRix/Assets-src/build.py"""
import base64, io, json, os, zipfile
from cryptography.hazmat.primitives import padding
from cryptography.hazmat.primitives.ciphers import Cipher, algorithms, modes

HERE = os.path.dirname(os.path.abspath(__file__))
ASSETS = os.path.join(HERE, "..", "Assets")
SERVER = os.path.join(HERE, "..", "..", "stubs", "Server", "content")
KEY, IV = b"KEY_PLACEHOLDER!", b"IV_PLACEHOLDER!!"


def encrypt(obj):
    padder = padding.PKCS7(128).padder()
    data = padder.update(json.dumps(obj, ensure_ascii=False).encode("utf-8")) + padder.finalize()
    enc = Cipher(algorithms.AES(KEY), modes.CBC(IV)).encryptor()
    return base64.b64encode(enc.update(data) + enc.finalize()).decode("ascii")


def write(path, text):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "w", encoding="utf-8", newline="") as f:
        f.write(text)


def course_files(course):
    """Relative path -> encrypted text of every content file of one course."""
    cid = course["id"]
    files = {f"questions/course_{cid}.json": encrypt({k: course[k] for k in ("id", "course_code", "course_title")})}
    sessions = []
    for s in course["sessions"]:
        sessions.append({"id": s["id"], "course_id": cid, "session": s["session"], "questions_count": len(s["questions"])})
        if s.get("theory"):
            sessions[-1]["theory_questions_count"] = len(s["theory"])
            files[f"questions/course_session_{s['id']}_theory_questions.json"] = encrypt(
                [{"id": q["id"], "question_no": n, "question": q["question"], "topic_id": str(q["topic_id"]),
                  "course_session_id": s["id"]} for n, q in enumerate(s["theory"], 1)])
        questions = [{"id": q["id"], "question_no": n, "question": q["question"],
                      "option_a": q["options"][0], "option_b": q["options"][1],
                      "option_c": q["options"][2], "option_d": q["options"][3],
                      "answer": q["answer"], "answer_meta": q["answer_meta"],
                      "topic_id": q["topic_id"], "course_session_id": s["id"]}
                     for n, q in enumerate(s["questions"], 1)]
        files[f"questions/course_session_{s['id']}_questions.json"] = encrypt(questions)
    files[f"questions/course_{cid}_sessions.json"] = encrypt(sessions)
    all_questions = [q for s in course["sessions"] for q in s["questions"]]
    topics = [dict(t, course_id=cid, questions_count=sum(q["topic_id"] == t["id"] for q in all_questions))
              for t in course["topics"]]
    files[f"questions/course_{cid}_topics.json"] = encrypt(topics)
    return files


def zipped(files):
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w", zipfile.ZIP_DEFLATED) as z:
        for name in sorted(files):
            z.writestr(zipfile.ZipInfo(name, (2024, 1, 1, 0, 0, 0)), files[name].encode("ascii"), zipfile.ZIP_DEFLATED)
    return buf.getvalue()


def main():
    with open(os.path.join(HERE, "content.json"), encoding="utf-8") as f:
        src = json.load(f)
    main_folder = os.path.join(ASSETS, "Content", "main")
    pkg, ec = src["package"], src["package"]["exam_content"]

    def ship(course, ec_id):
        """Writes one course's files to Assets and the stand-in's folder; returns its bundled and served entries."""
        files = course_files(course)
        for name, text in files.items():
            write(os.path.join(main_folder, name), text)
        archive = zipped(files)
        os.makedirs(SERVER, exist_ok=True)
        with open(os.path.join(SERVER, f"course_{course['id']}.zip"), "wb") as f:
            f.write(archive)
        write(os.path.join(SERVER, f"course_{course['id']}.json"), json.dumps(
            {k: course[k] for k in ("id", "course_code", "course_title", "syllabus") if k in course}, ensure_ascii=False, indent=1))
        for s in course["sessions"]:
            if s.get("theory"):  # the marking guides, which only the server holds
                write(os.path.join(SERVER, f"course_session_{s['id']}_theory_questions.json"), json.dumps(
                    [{"id": q["id"], "answer": q["answer"]} for q in s["theory"]], ensure_ascii=False, indent=1))
        status = {"id": course["id"], "exam_content_id": ec_id, "course_code": course["course_code"],
                  "course_title": course["course_title"], "file_size": len(archive),
                  "topics_count": len(course["topics"]), "sessions_count": len(course["sessions"]), "version": 1}
        return (dict(status, installed_version=1, downloaded=True),
                dict(status, course_sessions=[{"id": s["id"], "session": s["session"]} for s in course["sessions"]]))

    def entries(courses, ec_id, preloaded=False):
        shipped = [ship(c, ec_id) for c in courses]
        if preloaded:  # exam contents 1 and 5 list their courses from courses_<id>.json
            write(os.path.join(main_folder, f"questions/courses_{ec_id}.json"), encrypt(
                [{k: c[k] for k in ("id", "course_code", "course_title", "syllabus") if k in c} for c in courses]))
        return [b for b, _ in shipped], [s for _, s in shipped]

    main_bundled, main_served = entries(src["courses"], ec["id"])
    novel_bundled, novel_served = entries([src["novel"]], src["novel"]["exam_content_id"], True)
    lit_bundled, lit_served = entries(src["literature"], 5, True)
    write(os.path.join(main_folder, f"questions/classes_{ec['id']}.json"), json.dumps(
        [{"id": c["id"], "title": c["title"]} for c in src["classes"]], ensure_ascii=False, indent=1))
    write(os.path.join(main_folder, f"questions/topic_classes_{ec['id']}.json"), json.dumps(
        [{"topic_id": t, "classification_id": c["id"]} for c in src["classes"] for t in c["topics"]], ensure_ascii=False, indent=1))

    def catalogue(main_courses, novel_courses, lit_courses):
        p = {k: v for k, v in pkg.items() if k != "exam_content"}
        second = dict(src["second_package"])
        second["exam_contents"] = [dict(e, courses=novel_courses if e["id"] == 1 else lit_courses) for e in second["exam_contents"]]
        return [dict(p, exam_contents=[dict(ec, courses=main_courses)]), second]
    write(os.path.join(ASSETS, "json", "all_packages.json"), encrypt(catalogue(main_bundled, novel_bundled, lit_bundled)))
    write(os.path.join(SERVER, "packages.json"), json.dumps(catalogue(main_served, novel_served, lit_served), ensure_ascii=False, indent=1))


if __name__ == "__main__":
    main()
